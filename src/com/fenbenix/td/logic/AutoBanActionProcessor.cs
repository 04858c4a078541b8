/*
 * Answers every AutoBan request with a plain result of type AutoBan, without reading the action or
 * the profile. StartProcess throws NotSupportedException.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class AutoBanActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            return new ReturnActionResult() {Type = ServerActionTypes.AutoBan};
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
