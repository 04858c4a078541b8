/*
 * Answers a ping with a PingActionResult of type Ping, whatever action arrives; it never sets an
 * error and handles only synchronous processing.
 */
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
using System;
namespace com.fenbenix.td.logic
{
    public class PingActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            PingActionResult result = new PingActionResult()
            {
                Type = ServerActionTypes.Ping,
            };

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
