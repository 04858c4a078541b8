/*
 * Holds one server action with its unique id, expected result type, criticality and retry budget,
 * and records its outcome once. Each constructor reads a TransactionInfoAttribute from the action
 * type; without one, it falls back to a string result, critical, with no retries. The overloads
 * differ in which of these values the caller fixes. SetDone, SetError and Abort finish the
 * transaction only if it is not already done, then notify the Done handlers once and drop all
 * handlers. SetAttemptFailed counts failures and raises AttemptFailed until the budget is spent,
 * then finishes with the error.
 */
using System;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.transaction
{
    public class Transaction : ITransaction
    {
        public Transaction(ServerAction action)
        {
            // Every constructor reads action.Type, so action must not be null.
            Id = Guid.NewGuid().ToString();
            Action = action;

            TransactionInfoAttribute attr = EnumHelper.GetAttributeOrNull<TransactionInfoAttribute>(action.Type);

			if (attr == null)
			{
                ResultType = typeof (string);
                IsCritical = true;
                MaxFailedAttempts = 0;
			}
			else
			{
                ResultType = attr.DefaultResultType;
                IsCritical = attr.IsCritical;
                // Retries are allowed only when the attribute enables them; otherwise the budget
                // is 0 whatever MaxFailedAttempts the attribute holds.
                MaxFailedAttempts = attr.AvailableAttempts ? attr.MaxFailedAttempts : 0;
			}
        }

        public Transaction(ServerAction action,Type resultType)
        {
            Id = Guid.NewGuid().ToString();
            Action = action;
            ResultType = resultType;

            TransactionInfoAttribute attr = EnumHelper.GetAttributeOrNull<TransactionInfoAttribute>(action.Type);

            if (attr == null)
            {
                IsCritical = true;
                MaxFailedAttempts = 0;
            }
            else
            {
                IsCritical = attr.IsCritical;
                MaxFailedAttempts = attr.AvailableAttempts ? attr.MaxFailedAttempts : 0;
            }
        }

        public Transaction(ServerAction action,int  maxFailedAttempts)
        {
            Id = Guid.NewGuid().ToString();
            Action = action;
            // The caller's retry count is kept regardless of any attribute.
            MaxFailedAttempts = maxFailedAttempts;

            TransactionInfoAttribute attr = EnumHelper.GetAttributeOrNull<TransactionInfoAttribute>(action.Type);

            if (attr == null)
            {
                ResultType = typeof (string);
                IsCritical = true;
            }
            else
            {
                ResultType = attr.DefaultResultType;
                IsCritical = attr.IsCritical;
            }
        }

        private object _result;

        public string Id { get; private set; }
        public bool IsCritical { get; private set; }
		/// <summary>
		/// Throws until the transaction is done. After SetError the result is null, but a
		/// ServerActionResult that carries a server error is still stored as the result.
		/// </summary>
		public object GetResult()
		{
			if (!IsDone)
				throw new Exception("Failure to get a result. Transaction has not yet ended.");
			return _result;
		}

        private TransactionDelegate _eventDone;
        private TransactionDelegate _attemptFailed;

		/// <summary>
		/// Adding a handler after completion invokes it at once and clears the chain, so a late
		/// handler is still called exactly once.
		/// </summary>
		public event TransactionDelegate Done
		{
			add
			{
				_eventDone += value;
				if (IsDone)
					if (_eventDone != null)
					{
						_eventDone(this);
					    _eventDone = null;
					    _attemptFailed = null;
					}
			}
			remove { _eventDone -= value; }
		}

        public event TransactionDelegate AttemptFailed
        {
            add
            {
                // Handlers added after completion are dropped, since no further attempts can fail.
                if(!IsDone)
                    _attemptFailed += value;
            }
            remove { _attemptFailed -= value; }
        }

		public void SetDone(object result)
		{
		    if (IsDone)
		        return;

			// A result is accepted when it is null and no type is expected, or when it is non-null
			// and assignable to ResultType. Example: with ResultType string, a null result falls
			// into the else branch and becomes an incorrect-type error.
			if ((ResultType == null && result == null) || (ResultType != null && result != null && ResultType.IsAssignableFrom(result.GetType())))
			{
			    // A server result carrying an error is stored and also sets Error, so callers need
			    // to check Error even after a successful SetDone.
			    if (result is ServerActionResult)
			    {
			        ServerActionResult sar = result as ServerActionResult;
			        if (sar.Error != null)
			            Error = new ServerActionException(sar.Error);
			    }

			    _result = result;
			}
			else
			{
				_result = null;
                Error = new TransactionException(string.Format("Incorrect type of transaction ({0}) result", Action == null ? string.Empty : Action.Type.ToString()));
			}
		    IsDone = true;
            if (_eventDone != null)
			{
				_eventDone(this);
			    _eventDone = null;
			    _attemptFailed = null;
			}
		}

		public void SetError(Exception error)
		{
            if (IsDone)
                return;

		    // Unlike SetDone, this leaves the stored result untouched.
		    Error = error;

			IsDone = true;
			if (_eventDone != null)
			{
				_eventDone(this);
			    _eventDone = null;
			    _attemptFailed = null;
			}
		}

        public void SetAttemptFailed(Exception ex)
        {
            if (IsDone)
                return;
            // Example: with MaxFailedAttempts 2, the first two failures only raise AttemptFailed,
            // moving the count to 1 and then 2; the third finishes with that error and the count
            // stays at 2.
            if(MaxFailedAttempts<FailedAttemptsCount+1)
                SetError(ex);
            else
            {
                FailedAttemptsCount++;
                LastAttemptError = ex;
                if (_attemptFailed != null)
                {
                    _attemptFailed(this);
                }
            }
        }

        public void Abort()
        {
            if (IsDone)
                return;
            SetError(new TransactionAbortException());
        }

        public ServerAction Action { get; protected set; }
        public Type ResultType { get; protected set; }
        public bool IsDone { get; protected set; }
        public Exception Error { get; protected set; }
        public Exception LastAttemptError { get; protected set; }
		public int MaxFailedAttempts { get; set; }
        public int FailedAttemptsCount { get; protected set; }
	}
}
