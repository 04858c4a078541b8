using System.Collections.Generic;

public class BaseTowerComparer : IEqualityComparer<BaseTowerEntity>
{
    /// <summary>
    /// Two towers count as equal only by towerType; shooterType and entityType are ignored here.
    /// </summary>
    public bool Equals(BaseTowerEntity b1, BaseTowerEntity b2)
    {
        if (b1.towerType == b2.towerType)
            return true;
        return false;
    }

    public int GetHashCode(BaseTowerEntity bt)
    {
        // int.Parse throws a FormatException unless towerType, shooterType and entityType all read
        // as integers.
        int hCode = int.Parse(bt.towerType.ToString()) ^ int.Parse(bt.shooterType) ^ int.Parse(bt.entityType);
        return hCode.GetHashCode();
    }
}
