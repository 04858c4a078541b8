/*
 * The error stored on a transaction when it is aborted, with a fixed message.
 */
using System;

namespace com.fenbenix.td.transaction
{
    public class TransactionAbortException : Exception
    {
        public TransactionAbortException() : base("The transaction was aborted")
        {
        }
    }
}
