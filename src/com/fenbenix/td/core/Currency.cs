/*
 * Currency kinds numbered from zero in declaration order; None is 0.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum Currency
    {
        None,
        TimeCooldown,
        Prime,
        Silver,
        Gold,
        PWGold,
        Real
    }
}
