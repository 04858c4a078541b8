/*
 * Loot sizes from Light at 0 up to XXLarge at 6, with None at -1, so a default zero value is
 * Light, not None.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum LootKinds
    {
        None = -1,
        Light = 0,
        Medium = 1,
        MediumIron = 2,
        Large = 3,
        XLarge = 4,
        XVLarge = 5,
        XXLarge = 6
    }
}
