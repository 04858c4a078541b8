using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum GamePlayStates
    {
        /// <summary>
        /// None is 0, so it is the default value.
        /// </summary>
        None,
        BuildingTower,              // build mode entered
        BuiltTower,                 // exited build mode with resulted Tower
        SellTower,                  // sell tower, restore map/resources
        UpgradeTower,               // upgrade tower to the next level
        ApplyingEnchant,            // enchant in progress
        ApplyEnchant,               // enchant applied
        ApplyingMagic,              // magic in progress
        ApplyMagic,                 // magic applied
        MagicBoom,                  // magic bamm!!!11
        TalkNotification,           // NPC speaks
        CutsceneNoHUD,              // cut-scene mode in progress with HUD disabled
        CutsceneHUD,                // cut-scene mode in progress with HUD enabled
        AlterTower                  // tower alteration (evolution) in progress
    }
}
