/*
 * Arguments for WaiterWWW callbacks: the request key plus either the finished WWW with a null
 * error, or a null WWW with an error message such as "Timeout".
 */
using System;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
    public class WaiterWWWEventArgs : EventArgs
    {
        public WaiterWWWEventArgs(string name, WWW target, string error)
        {
            Name = name;
            Error = error;
            Target = target;
        }

        /// <summary>
        /// The setters are private, so the values are fixed at construction.
        /// </summary>
        public string Name { get; private set; }

        public WWW Target { get; private set; }

        public string Error { get; private set; }
    }
}
