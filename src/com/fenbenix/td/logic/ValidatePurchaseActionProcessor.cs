/*
 * Builds a result typed ValidatePurchase and returns it without reading the action or setting
 * Error; StartProcess is not supported and throws.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class ValidatePurchaseActionProcessor : IActionProcessor
    {
        public ValidatePurchaseActionProcessor()
        {
        }

        public object Process(ServerAction action)
        {
            ReturnActionResult result = new ReturnActionResult {Type = ServerActionTypes.ValidatePurchase};

            return result;
        }

        public ITask StartProcess( ServerAction action )
        {
            throw new NotSupportedException();
        }
    }
}
