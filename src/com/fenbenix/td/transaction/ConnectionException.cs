/*
 * Signals a transport failure; TransactionWorker retries these while the transaction has attempts
 * left.
 */
using System;

namespace com.fenbenix.td.transaction
{
    public class ConnectionException : Exception
    {
        public ConnectionException(string msg) : base(msg)
        {
        }
    }
}
