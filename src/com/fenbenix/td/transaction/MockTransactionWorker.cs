/*
 * Routes transactions to the in-process MockServer instead of the network and relays its results
 * through OnComplete.
 */
namespace com.fenbenix.td.transaction
{
	public class MockTransactionWorker : TransactionWorker
	{
		private bool _listen;

		public MockTransactionWorker(string name, string address, FormatTypes format) : base(name, address, format)
		{
		}

		private void MockServer_Done(string id, object response, System.Exception error)
		{
			if (!Contains(id))
				return;

			OnComplete(id, response, error);
		}

		protected override void OnStart(Transaction transaction, ServerActionTypes type, object request)
		{
			// The Done handler is attached once, on the first start, and is not detached in this
			// class.
			if (!_listen)
			{
				MockServer.Instance.Done += MockServer_Done;
				_listen = true;
			}
			MockServer.Instance.StartProcessing(transaction.Id, type, request);
		}
	}
}
