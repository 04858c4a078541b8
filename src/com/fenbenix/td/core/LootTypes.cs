/*
 * Loot sources: in-game loot, which is the default zero, or a booster.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum LootTypes
    {
        LootGame,
        Booster
    }
}
