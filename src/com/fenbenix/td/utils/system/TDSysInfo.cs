/*
 * Value type holding memory used, free and total figures as strings.
 */
namespace com.fenbenix.td.utils.system
{
    public struct TDSysInfo
    {
        public string memUsed;
        public string memFree;
        public string memTotal;
    }
}
