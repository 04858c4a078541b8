/*
 * Card categories numbered in steps of 100, with Buff at 950, matching the value ranges each
 * category's cards occupy in the Cards enum.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum CardCategories
    {
        None = -1,
        Tower = 0,
        Enchant = 100,
        Magic = 200,
        Gold = 300,
        Silver = 400,
        Exp = 500,
        Chest = 600,
        Booster = 700,
        Mirror = 800,
        RarityUpgrade = 900,
        Buff = 950,
        Creeps = 1000,
        Other = 2000
    }
}
