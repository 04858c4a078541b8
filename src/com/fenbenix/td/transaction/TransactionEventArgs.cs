/*
 * Event arguments that carry a single transaction to handlers.
 */
using System;

namespace com.fenbenix.td.transaction
{
    public class TransactionEventArgs : EventArgs
    {
        public TransactionEventArgs(ITransaction transaction)
        {
            Transaction = transaction;
        }

        public ITransaction Transaction { get; private set; }
    }
}
