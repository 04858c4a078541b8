using System;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// Accepts every name without checking it.
    /// </summary>
    public class CheckNameActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            return new ReturnActionResult { Type = ServerActionTypes.CheckName, Return = string.Empty };
        }
    }
}
