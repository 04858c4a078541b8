/*
 * Carries which tower card was upgraded and to what level, optionally with the tower itself; the
 * values are set only by the constructors.
 */
using System;
using com.fenbenix.td.core;


public class UpgradeTowerEventArgs : EventArgs
{
    /// <summary>
    /// This overload leaves UpgradedTower null.
    /// </summary>
    public UpgradeTowerEventArgs(Cards key, int upgradeLevel)
	{
        TowerKey = key;
        UpgradeLevel = upgradeLevel;
    }
    public UpgradeTowerEventArgs(Cards key, int upgradeLevel, BaseTowerEntity tower)
    {
        TowerKey = key;
        UpgradeLevel = upgradeLevel;
        UpgradedTower = tower;
    }

    public Cards TowerKey { get; private set; }
    public int UpgradeLevel { get; private set; }
    public BaseTowerEntity UpgradedTower { get; private set; }
}
