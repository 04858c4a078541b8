/*
 * Saves the CurrentCollection part of the current profile for every request and returns an empty
 * CardShown result. The action is not read, and with no catch a save exception reaches the caller.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class CardShownActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.CurrentCollection);
            return new ReturnActionResult { Type = ServerActionTypes.CardShown, Return = string.Empty };
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
