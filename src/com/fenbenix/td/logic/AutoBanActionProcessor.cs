using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// Acknowledges AutoBan without changing the profile and never sets an error.
    /// </summary>
    public class AutoBanActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            return new ReturnActionResult() {Type = ServerActionTypes.AutoBan};
        }
    }
}
