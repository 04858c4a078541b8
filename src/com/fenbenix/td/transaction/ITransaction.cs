/*
 * Tracks a server action over its attempts, counts failures against a maximum, raises Done or
 * AttemptFailed, and gives access to the result and the errors.
 */
using System;

namespace com.fenbenix.td.transaction
{
	public interface ITransaction
	{
		event TransactionDelegate Done;
		event TransactionDelegate AttemptFailed;

		string Id { get; }
		bool IsCritical { get; }
		ServerAction Action { get; }
		Type ResultType { get; }
		int MaxFailedAttempts { get; }
		int FailedAttemptsCount { get; }
		bool IsDone { get; }
		Exception Error { get; }
		Exception LastAttemptError { get; }

		object GetResult();
		void Abort();
	}
}
