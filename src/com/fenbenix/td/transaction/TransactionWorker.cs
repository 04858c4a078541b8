/*
 * Base for workers that turn a transaction's action into a request, hand it to a subclass
 * transport, and turn the reply into the transaction's result. Start serializes the action as
 * JSON, XML or the raw object according to Format, can zip string requests, records the
 * transaction by id and calls OnStart. Subclasses report back through OnComplete, which removes
 * the record. It then retries connection failures while attempts remain, or decodes the response
 * and finishes the transaction. If a transaction ends by other means, its Done handler removes the
 * record, so late replies are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;

namespace com.fenbenix.td.transaction
{
    public abstract class TransactionWorker
    {
        public TransactionWorker(string name, string address, FormatTypes format)
        {
            Name = name;
            Address = address;
            Format = format;
        }

        public string Name { get; protected set; }
        public string Address { get; protected set; }
        public FormatTypes Format { get; protected set; }
		public bool ZipRequest { get; set; }
		public bool UnZipResponse { get; set; }

        /// <summary>
        /// Holds in-flight transactions by id, from Start until OnComplete,
        /// AbortCurrentTransactions or the transaction's own completion removes the entry.
        /// </summary>
        private Dictionary<string, Transaction> _transationDict = new Dictionary<string, Transaction>();

        public bool Contains(string transactionId)
        {
            return _transationDict.ContainsKey(transactionId);
        }

        public void Start(Transaction transaction)
        {
            // Stays None for transactions without an action.
            ServerActionTypes type = ServerActionTypes.None;
            object request;

            // Each risky step has its own catch that labels the failure, and the outer catch
            // covers anything else. On every failure path the transaction is finished with an
            // error and is never recorded or sent.
            try
            {
                if (transaction.Action != null)
                {
                    switch (Format)
                    {
                        case FormatTypes.Json:

                            try
                            {
                                request = transaction.Action.Obj2JsonStr();
                            }
                            catch (Exception ex)
                            {
                                var error = new TransactionException(transaction, "JSON make error", ex);
                                transaction.SetError(error);
                                TestFlight.Log(error.ToString());
                                return;
                            }

                            break;

                        case FormatTypes.Xml:

                            try
                            {
                                request = transaction.Action.Obj2XmlStr();
                            }
                            catch (Exception ex)
                            {
                                var error = new TransactionException(transaction, "XML make error", ex);
                                transaction.SetError(error);
                                TestFlight.Log(error.ToString());
                                return;
                            }

                            break;

                        default:
                            // Other formats pass the action object itself; the HTTP worker rejects
                            // anything that is not a string or byte array.
                            request = transaction.Action;
                            break;
                    }

                    type = transaction.Action.Type;
                }
                else
                {
                    request = null;
                }

                if (GlobalEventManager.Instance.DebugMode)
                {
                    Logger.LogInfo(string.Format("Start transaction [{0}]: {1}", transaction.Id, request));
                }

                // Only string requests are zipped: they become compressed UTF-8 bytes, which the
                // HTTP worker then posts as binary data.
                if (ZipRequest && request is string)
                {
                    try
                    {
                        request = Encoding.UTF8.GetBytes(request as string).Zip(CompressionMode.Compress);
                    }
                    catch (Exception ex)
                    {
                        var error = new TransactionException(transaction, "Zipping error", ex);
                        transaction.SetError(error);
                        TestFlight.Log(error.ToString());
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                var error = new TransactionException(transaction, "Make request error", ex);
                transaction.SetError(error);
                TestFlight.Log(error.ToString());
                return;
            }

            // Add throws on a duplicate id, so a transaction still in flight here cannot be
            // started twice. A retry from OnComplete works because the entry was removed first.
            _transationDict.Add(transaction.Id, transaction);
            // If the transaction is already done, Transaction's add accessor runs this handler at
            // once, which removes the entry just added.
            transaction.Done += OnTransactionDoneOutside;
            OnStart(transaction, type, request);
        }

        public void AbortCurrentTransactions()
        {
            if (_transationDict.Count > 0)
            {
                // Copying and clearing first leaves nothing for the handlers triggered by Abort to
                // remove. Calling OnTransactionDoneOutside before Abort unsubscribes this worker
                // and lets subclasses cancel pending requests.
                Transaction[] transactions = _transationDict.Values.ToArray();
                _transationDict.Clear();

                foreach (Transaction transaction in transactions)
                {
                    OnTransactionDoneOutside(transaction);
                    transaction.Abort();
                }
            }
        }

        protected abstract void OnStart(Transaction transaction, ServerActionTypes type, object request);

        /// <summary>
        /// Overrides must call this base method so the subscription and the record are removed.
        /// </summary>
        protected virtual void OnTransactionDoneOutside(ITransaction sender)
        {
            sender.Done -= OnTransactionDoneOutside;
            _transationDict.Remove(sender.Id);
        }

		protected void OnComplete(string id, object response, Exception exception)
		{
			Transaction transaction;
			if(_transationDict.TryGetValue(id,out transaction))
			{
                // Unsubscribing and removing before finishing keeps SetDone or SetError from
                // re-entering OnTransactionDoneOutside, and lets a retry call Start again with the
                // same id.
                transaction.Done -= OnTransactionDoneOutside;
                _transationDict.Remove(id);
                if (exception != null)
                {
                    // Only a ConnectionException is retried, and only when the transaction has any
                    // retry budget; other errors finish it at once.
                    if (exception is ConnectionException && transaction.MaxFailedAttempts > 0) 
                    {
                        if (GlobalEventManager.Instance.DebugMode)
                        {
                            Logger.LogInfo(string.Format("OnComplete transaction attempt {2} failed [{0}]: {1}", transaction.Id, exception.Message, transaction.FailedAttemptsCount+1));
                        }

                        transaction.SetAttemptFailed(exception);
                        // SetAttemptFailed finishes the transaction once the budget is spent.
                        // Otherwise Start rebuilds and resends the request, and the HTTP worker
                        // sends it with a delay because FailedAttemptsCount is now above zero.
                        if(!transaction.IsDone)
                            Start(transaction);
                    }
                    else
                    {
                        if (GlobalEventManager.Instance.DebugMode)
                        {
                            Logger.LogInfo(string.Format("OnComplete transaction error [{0}]: {1}", transaction.Id, exception.Message));
                        }

                        transaction.SetError(exception);
                    }
				}
				else
				{
					// A byte response becomes a UTF-8 string only when UnZipResponse is on;
					// without it, the bytes reach SetDone unchanged.
					if (UnZipResponse && response is byte[])
					{
						try
						{
                            Logger.LogInfo(string.Format("Unziping {0}",transaction.Action));
							response = Encoding.UTF8.GetString((response as byte[]).Zip(CompressionMode.Decompress));
						}
						catch (Exception ex)
						{
							TransactionException error = new TransactionException(transaction, "Unziping error", ex);
							transaction.SetError(error);
                            TestFlight.Log(error.ToString());
							return;
						}
					}
                    
                    if (GlobalEventManager.Instance.DebugMode)
                    {
                        Logger.LogInfo(string.Format("OnComplete transaction [{0}]: {1} {2}", transaction.Id, transaction.Action, transaction.ResultType));
                        Logger.LogInfo("response: " + response);
                    }

                    // SetDone accepts a null result only when ResultType is null.
                    if (response == null)
                    {
                        transaction.SetDone(null);
                    }
                    else if (response is string)
                    {
                        string str = response as string;

                        // Strings that look like JSON or XML are parsed into ResultType. Any other
                        // string is passed as is, and SetDone accepts it only if ResultType can
                        // hold a string.
                        if (str.IsJson())
                        {
                            object res = null;
                            try
                            {
                                res = SerializeUtility.JsonStr2Obj(str, transaction.ResultType);
                            }
                            catch (Exception ex)
                            {
                                var error = new TransactionException(transaction, "JSON parse error", ex);
                                transaction.SetError(error);
                                TestFlight.Log(error.ToString());
                                return;
                            }
                            transaction.SetDone(res);
                        }
                        else if (str.IsXml())
                        {
                            object res = null;
                            try
                            {
                                res = SerializeUtility.XmlStr2Obj(str, transaction.ResultType);
                            }
                            catch (Exception ex)
                            {
                                var error = new TransactionException(transaction, "XML parse error", ex);
                                transaction.SetError(error);
                                TestFlight.Log(error.ToString());
                                return;
                            }
                            transaction.SetDone(res);
                        }
                        else
                        {
                            transaction.SetDone(str);
                        }
                    }
                    else
                    {
                        // Non-string responses, such as bytes with unzipping off, go to SetDone
                        // unchanged and must match ResultType.
                        transaction.SetDone(response);
                    }
                }
			}
		}
    }
}
