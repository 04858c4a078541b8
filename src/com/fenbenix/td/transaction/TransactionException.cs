/*
 * Transaction failure with a message and an optional inner exception, plus a form that prefixes
 * the action. The three-argument form joins the action's text, the message and the inner
 * exception's message on separate lines, leaving out any part that is null.
 */
using System;

namespace com.fenbenix.td.transaction
{
	public class TransactionException : Exception
	{
		public TransactionException(string msg) : base(msg)
		{
		}

		public TransactionException(string msg, Exception innerException)
			: base(msg, innerException)
		{
		}

        public TransactionException(Transaction tr, string msg, Exception innerException)
            : base(string.Format("{0}{1}{2}", tr.Action==null?string.Empty:tr.Action.ToString(), msg==null?string.Empty:"\n"+msg, innerException==null?string.Empty:"\n"+innerException.Message), innerException)
        {
        }
	}
}
