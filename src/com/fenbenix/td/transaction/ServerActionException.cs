/*
 * Wraps a server-reported error, keeping its message along with the error's Id and Context.
 */
using System;

namespace com.fenbenix.td.transaction
{
	public class ServerActionException : Exception
    {
		public ServerActionException(ServerError error)
            : base(error.Message)
		{
			Id = error.Id;
			Context = error.Context;
        }

        public int Id { get; private set; }

        public string Context { get; private set; }
    }
}
