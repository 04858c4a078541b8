/*
 * Extends the HTTP worker by appending an MD5 hash parameter to the query string, computed over
 * the request, a fixed key and the action's session key.
 */
using System.Collections.Generic;
using System.Text;
using com.fenbenix.td.utils.xml;

namespace com.fenbenix.td.transaction
{
	public class SignedHTTPTransactionWorker : HTTPTransactionWorker
	{
		private const string KEY = "SIGNING_KEY_PLACEHOLDER";

		public SignedHTTPTransactionWorker(string name, string address, FormatTypes format) : base(name, address, format)
		{
		}

		protected override string GetQueryString(Transaction transaction, object request)
		{
			string queryString = base.GetQueryString(transaction,request);

			string hash;

			// A string request is hashed as one concatenated string, and a byte request as its
			// bytes followed by the UTF-8 bytes of the key and session key. Any other request gets
			// no hash parameter, and OnStart then rejects it.
			if (request is string)
			{
				hash = SerializeUtility.GetMd5Hash(request as string + KEY + transaction.Action.SessionKey);
			}
			else if(request is byte[])
			{
				List<byte> bytes = new List<byte>(request as byte[]);
				bytes.AddRange(Encoding.UTF8.GetBytes(KEY));
				bytes.AddRange(Encoding.UTF8.GetBytes(transaction.Action.SessionKey));
				hash = SerializeUtility.GetMd5Hash(bytes.ToArray());
			}
			else
			{
				hash = null;
			}

			if (hash != null)
				queryString = queryString + "&hash=" + hash;

			return queryString;
		}
	}
}
