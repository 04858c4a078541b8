/*
 * Wraps a failure while applying a difference node, naming that node and its data.
 */
using System;
namespace com.fenbenix.objectmodel
{
	public class UpdaterException : System.Exception
	{
		public UpdaterException(DifferenceTreeNode node, System.Exception inner) : base(string.Format("Updater failed on node: {0} {1}", node.Name, node.Data), inner)
		{
		}
	}
}
