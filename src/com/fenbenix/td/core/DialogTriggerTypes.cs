/*
 * Events that can trigger a dialog, numbered from zero; MAX follows the last real trigger, so its
 * value is their count, 11.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
    public enum DialogTriggerTypes
    {

        Timer,  
        Wave_killed,   
        Wave_spawned,  
        Wave_clicked,  
        Tower_sell,  
        Apply_magic,  
        Apply_enchant,  
        Tower_upgrade,  
        Stage_spawned,
        Tower_alter,
        Tower_built,

        MAX

    }
}
