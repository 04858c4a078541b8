/*
 * Component that tags a GameObject as a named tile group.
 */
using UnityEngine;


namespace com.fenbenix.td.utils.levelEditor
{
	public class GroupTile3d : MonoBehaviour
	{
		public string groupName;
	}
}
