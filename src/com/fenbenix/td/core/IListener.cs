/*
 * Listener that receives events by method name and arguments and carries a priority value.
 */
using com.fenbenix.td.utils;

namespace com.fenbenix.td.core
{
    public interface IListener
    {
        object listenerObject { get; set;  }
        int priority { get; set; }

        bool OnPropogateEvent(string MethodName, params object[] arguments);
    }
}
