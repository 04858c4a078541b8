/*
 * Sends each transaction as an HTTP request whose URL carries the action type and whose body is a
 * form field named data, holding either the serialized string or the byte payload. Requests go
 * through the shared WaiterWWW: the first attempt uses Wait and retries use WaitWithDelay. The
 * WaiterWWW callback turns transport errors into ConnectionException and passes the response body,
 * as raw bytes or as text, to OnComplete.
 */
using System;
using System.Text;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
	public class HTTPTransactionWorker : TransactionWorker
	{
		public HTTPTransactionWorker(string name, string address, FormatTypes format) : base(name, address, format)
		{
		}

		protected void WaiterWWW_Done(object sender, WaiterWWWEventArgs e)
		{
			// Callbacks for ids this worker no longer holds, such as aborted or already completed
			// transactions, are ignored.
			if (!Contains(e.Name))
				return;

			if (e.Error != null)
				OnComplete(e.Name, null, new ConnectionException(e.Error));
			else if (!string.IsNullOrEmpty(e.Target.error))
				OnComplete(e.Name, null, new ConnectionException(e.Target.error));
			else
				if (UnZipResponse)
				{
					string contentType = string.Empty;
                    // Bytes are passed on only when unzipping is on and the response declares an
                    // application/zip content type; otherwise the text is used.
                    if (e.Target.responseHeaders.TryGetValue("CONTENT-TYPE", out contentType) && contentType.Contains("application/zip"))
                        OnComplete(e.Name, e.Target.bytes, null);
                    else
                        OnComplete(e.Name, e.Target.text, null);
				}
                else
                    OnComplete(e.Name, e.Target.text, null);

		}

		protected virtual string GetQueryString(Transaction transaction,object request)
		{
			// Example: an address A and action type X give A?at=X.
			return Address + "?at=" + transaction.Action.Type;
		}

		protected override void OnStart(Transaction transaction, ServerActionTypes type, object request)
		{
			string queryString = GetQueryString(transaction, request);

			object hData = null;

			if (request is string)
			{
				WWWForm form = new WWWForm();
				form.AddField("data",request as string);
				hData = form;
			}
			else if (request is byte[])
			{
				WWWForm form = new WWWForm();
                form.AddBinaryData("data", request as byte[]);
				hData = form;
			}
			else
			{
				// Any other request fails the transaction through OnComplete, including the raw
				// action object sent for non-JSON, non-XML formats.
				OnComplete(transaction.Id, null, new Exception("Unsupported request format"));
				return;
			}

			if(transaction.FailedAttemptsCount==0)
                WaiterWWW.Instance.Wait(transaction.Id, queryString, hData, WaiterWWW_Done);
            else
                WaiterWWW.Instance.WaitWithDelay(transaction.Id, queryString, hData, WaiterWWW_Done);
		}

		/// <summary>
		/// Decompresses only when UnZipResponse is set, then decodes the bytes as UTF-8.
		/// </summary>
		protected string BytesResponseToString(byte[] response)
		{
			if (UnZipResponse)
                response = response.Zip(System.IO.Compression.CompressionMode.Decompress);

			return Encoding.UTF8.GetString(response);
		}

        protected override void OnTransactionDoneOutside(ITransaction sender)
        {
            base.OnTransactionDoneOutside(sender);
            // When a transaction finishes elsewhere, such as by abort, its pending request is
            // cancelled as well.
            WaiterWWW.Instance.Cancel(sender.Id);
        }
    }
}
