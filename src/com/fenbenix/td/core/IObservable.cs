/*
 * Contract for registering listeners with a priority and invoking a named method on them with
 * arguments, returning a bool.
 */
using System;

using UnityEngine;

namespace com.fenbenix.td.core
{
    public interface IObservable
    {
        void AddListener(object listener, int priority);
        bool InvokeOnListeners(string MethodName, params object[] arguments);
    }
}
