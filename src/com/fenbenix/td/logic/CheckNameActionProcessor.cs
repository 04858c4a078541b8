/*
 * Answers every request with an empty CheckName result, without reading the action or the profile.
 * StartProcess throws NotSupportedException.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class CheckNameActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            return new ReturnActionResult { Type = ServerActionTypes.CheckName, Return = string.Empty };
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
