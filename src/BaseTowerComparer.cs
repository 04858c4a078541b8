/*
 * Lets hash-based collections treat towers as equal whenever their towerType matches, and hashes
 * that type's integer value so equal towers always collide.
 */
using System.Collections.Generic;

public class BaseTowerComparer : IEqualityComparer<BaseTowerEntity>
{
    public bool Equals(BaseTowerEntity b1, BaseTowerEntity b2)
    {
        if (b1.towerType == b2.towerType)
            return true;
        return false;
    }

    public int GetHashCode(BaseTowerEntity bt)
    {
        int hCode = (int)bt.towerType;
        return hCode.GetHashCode();
    }
}
