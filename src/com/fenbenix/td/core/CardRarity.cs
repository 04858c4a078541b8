/*
 * Rarity tiers from None up to Legendary, numbered from zero in declaration order.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum CardRarity
    {
        None,
        Normal,
        Rarity,
        Unique,
        Legendary
    }
}
