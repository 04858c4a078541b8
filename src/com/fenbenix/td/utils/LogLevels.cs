/*
 * Bit-flag log levels, where All is 7, the union 1|2|4 of Info, Warning and Error.
 */
using System;
namespace com.fenbenix.td.utils
{
    [Flags]
    public enum LogLevels :long
    {
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 4,
        All = 7
    }
}
