/*
 * XML-mapped description classes for game entities, filled by XmlSerializer from the attributes on
 * their fields. GameEntitySL is the per-entity record: name, type, FX and sound events, a
 * SettingSL for the base stats and one SettingSL per upgrade level. It also derives creep balance
 * figures from its modifier, with the HPS value computed once and cached. SettingSL pairs a
 * modifier with ability definitions and returns ability instances or clones from them. The other
 * classes hold nested data: random spawn rules, named entity events, sound events and
 * notifications.
 */
using System.Xml;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

public class GameEntitySL {
    [XmlAttribute("name")] public string name;
    [XmlAttribute("type")] public string type;
    [XmlAttribute("shootType")] public ShootTypes shootType;
    [XmlAttribute("waitForRotationAngle")] public float waitForRotationAngle = 0.0F;
    [XmlAttribute("default_icon")] public string defaultIcon;
    [XmlElement("isOccupiable")] public bool isOccupiable;

    [XmlElement("fx")] public GameEntityFXSL fx;
    [XmlArray("sfx"), XmlArrayItem("event", typeof(GameEntitySFXSL))] public GameEntitySFXSL[] sfx;
    [XmlElement("setting")] public SettingSL setting;
    [XmlArray("upgrades"), XmlArrayItem("upgrade")] public SettingSL[] upgrades;

    public int tier = 0;
    public string title;
    public string description;
    /// <summary>
    /// -1 stands for no encyclopedia entry when the element is missing.
    /// </summary>
    [XmlElement("encyclopedia")] public int encyclopediaNum = -1;
    public string titleLocKey = "#MAP_OBJECT_RANGE_RUNE_DESCRIPTION";
    public string descriptionLocKey = "#MAP_OBJECT_RANGE_RUNE_DESCRIPTION";
    public string groups;

    [XmlElement("random_rules")]
    public RandomRulesSL randomRules;

    [XmlElement("properties")]
    public GameEntityPropertiesSL properties;
    
    [XmlElement("entityEvents")]
    public GameEntityEventsSL entityEvents;
    
    [XmlElement("unlock_prerequisite")]
    public com.fenbenix.td.prerequisits.PrerequisiteSL unlock_prerequisite = new com.fenbenix.td.prerequisits.PrerequisiteSL();
    
    /// <summary>
    /// -1 means "not yet computed". XmlIgnore and JsonIgnore keep the cache out of both
    /// serializers.
    /// </summary>
    [XmlIgnore, JsonIgnore] private float _calcedHPS = -1.0F;

    public GameEntitySL() { }

    /// <summary>
    /// Computed once, on first read; setting, its modifier and randomRules must be non-null then.
    /// Base is health × (speed / 75) × swarm, and each Transporter ability adds spawnEnemyCount ×
    /// that creep's health × speed / 75. Each active preference then scales the result by (1 -
    /// bonus). Example: health 100, speed 150, swarm 2 gives 400; if immune with immuneHPSBonus
    /// 0.25, 300.
    /// </summary>
    public float creepHPS {
        get {
            if (_calcedHPS < 0.0F) {
                float health = setting.modifier.GetValueByType(ModifierFieldTypes.Health);
                float speed = setting.modifier.GetValueByType(ModifierFieldTypes.Speed) / 75.0F;
                // A missing swarm element leaves swarm at 0, which makes the base term 0.
                _calcedHPS = health * speed * randomRules.swarm;
                
                if (setting != null && setting.abilities != null) {
                    GameEntitiesSL creeps = ResourceManager.Instance.Creeps;
                    for (int i = 0; i < setting.abilities.Length; ++i) {
                        com.fenbenix.td.affecting.abilities.AbilitySL abilitySL = setting.abilities[i];
                        if (abilitySL.settings.abilityType == AbilityTypes.Transporter) {
                            // The spawned creep is looked up by name in the creep list.
                            GameEntitySL entitySL = creeps.GetEntityWithName(abilitySL.settings.spawnEnemyType);
                            _calcedHPS += abilitySL.settings.spawnEnemyCount *
                                            entitySL.setting.modifier.GetValueByType(ModifierFieldTypes.Health) *
                                                entitySL.setting.modifier.GetValueByType(ModifierFieldTypes.Speed) / 
                                                    75.0F;
                        }
                    }
                }

                if (groups == "immune") {
                    // The preference defaults to "0", so a missing key leaves the value unchanged.
                    _calcedHPS *= 1.0F - GlobalPreferences.ForceInstance.GetValue("immuneHPSBonus", "0").ToFloat();
                }

                // Bit test: any creep whose enemy type includes the Air flag gets the fly
                // reduction.
                if ((setting.modifier.GetEnemyType() & EnemyBitFlags.Air) != 0) {
                    _calcedHPS *= 1.0F - GlobalPreferences.ForceInstance.GetValue("flyHPSBonus", "0").ToFloat();
                }

                // Only creeps spawning in groups larger than one get the swarm reduction.
                if (randomRules != null && randomRules.swarm > 1) {
                    _calcedHPS *= 1.0F - GlobalPreferences.ForceInstance.GetValue("swarmHPSBonus", "0").ToFloat();
                }
            }
            return _calcedHPS;
        }
    }

    public float creepReward {
        get {
            return setting.modifier.GetValueByType(ModifierFieldTypes.Gold);
        }
    }

    public float creepBaseSpeed {
        get {
            return setting.modifier.GetValueByType(ModifierFieldTypes.Speed);
        }
    }
    
    /// <summary>
    /// Same speed scaling as in creepHPS: a speed of 150 gives 2.
    /// </summary>
    public float creepEffectiveSpeed {
        get {
            return setting.modifier.GetValueByType(ModifierFieldTypes.Speed) / 75.0F;
        }
    }
}

public class GameEntityFXSL {
    [XmlElement("spawnFX")] public com.fenbenix.td.affecting.abilities.AbilityFXSL spawnFX;
    [XmlElement("deathFX")] public com.fenbenix.td.affecting.abilities.AbilityFXSL deathFX;
    [XmlElement("shootFX")] public com.fenbenix.td.affecting.abilities.AbilityFXSL shootFX;
    [XmlElement("entityFX")] public com.fenbenix.td.affecting.abilities.AbilityFXSL entityFX;

    public GameEntityFXSL() { }
}

public class GameEntityPropertiesSL{
    [XmlElement("health")]
    public string health;
    [XmlElement("speed")]
    public string speed;
    [XmlElement("range")]
    public string range;
}

public class RandomRulesSL {
    [XmlElement("spawn_time_min")] public float spawnTimeMin = 0.0F;
    [XmlElement("spawn_time_max")] public float spawnTimeMax = 0.0F;
    [XmlElement("swarm")] public int swarm;
}

public class GameEntityEventsSL {
    [XmlArray("events"), XmlArrayItem("event")] public GameEntityEventSL[] events;
    public GameEntityEventsSL(){}

    /// <summary>
    /// Linear scan that returns the first event with a matching name, or null when there is none or
    /// the array is missing.
    /// </summary>
    public GameEntityEventSL GetEventByName(string eventName) {
        if(events == null) return null;

        for(int i = 0; i < events.Length; i++) {
            if(events[i].eventName == eventName) return events[i];
        }
        return null;
    }
    
    public int GetCount()
    {
        // Treats a missing events array as zero events.
        return events != null ? events.Length : 0;
    }
}

public class GameEntityEventSL {
    [XmlAttribute("eventName")] public string eventName;
    [XmlAttribute("value")] public string value;
    /// <summary>
    /// Holds the element's inner text, separate from its value attribute.
    /// </summary>
    [XmlText] public string text;
}

public class GameEntitySFXSL {
    [XmlAttribute("eventName")] public string eventName;
    [XmlAttribute("source")] public string source;
    /// <summary>
    /// Defaults to full volume; the constructors below overwrite it, and the first one leaves
    /// pausable at true.
    /// </summary>
    [XmlAttribute("relativeVolume")] public float relativeVolume = 1.0F;
    [XmlAttribute("timeScale")] public bool timeScale;
    [XmlAttribute("pausable")] public bool pausable = true;
    [XmlAttribute("sessionLimit")] public int sessionLimit;
    [XmlAttribute("unique")] public bool unique;
    [XmlAttribute("ableToCut")] public bool ableToCut;

    public GameEntitySFXSL(){}

    public GameEntitySFXSL(string _source, bool _timeScale, int _sessionLimit, float _relativeVolume) {
        source = _source;
        timeScale = _timeScale;
        sessionLimit = _sessionLimit;
        relativeVolume = _relativeVolume;
    }

    public GameEntitySFXSL(string _source, bool _timeScale, int _sessionLimit, float _relativeVolume, bool _pausable) {
        source = _source;
        timeScale = _timeScale;
        sessionLimit = _sessionLimit;
        relativeVolume = _relativeVolume;
        pausable = _pausable;
    }
}

public class VoiceSFXSL
{
    [XmlAttribute("delay")] public float delay;
    [XmlAttribute("source")] public string source;
}

public class NotificationSL {
    [XmlElement("text")] public string text;
    [XmlAttribute("logName")] public string logName;
    [XmlElement("locKey")] public string locKey;
    [XmlElement("icon")] public string icon;
    [XmlElement("showValue")] public bool showValue;
    [XmlElement("dismissOnPlayState")] public GamePlayStates dismissOnPlayState;
    [XmlElement("dismissOnGameState")] public GameStates dismissOnGameState;
    [XmlElement("tapOnScreenDismiss")] public bool tapOnScreenDismiss;
    [XmlElement("pauseGameOnAppear")] public bool pauseGameOnAppear;
    [XmlElement("resumeOnDismiss")] public bool resumeOnDismiss;
    [XmlElement("showTimer")] public float showTimer;
    [XmlElement("entityType")] public string entityType;
    [XmlElement("dontLock")] public bool dontLock;
    [XmlElement("notModal")] public bool notModal;
    [XmlElement("entityEvents")] public GameEntityEventsSL entityEvents;
    public string optionalText;

    [XmlElement("prefab")] public string prefab = "blankNotification";

    [XmlArray("sfx"), XmlArrayItem("event", typeof(GameEntitySFXSL))] public GameEntitySFXSL[] sfx;
    [XmlElement("voice")] public VoiceSFXSL voicesfx;

    /// <summary>
    /// Invalid only when there is no text and the default prefab is kept; a custom prefab is valid
    /// without any text.
    /// </summary>
    public bool IsValid {
        get {
            if(string.IsNullOrEmpty(text) && prefab == "blankNotification") {
                return false;
            }

            return true;
        }
    }
}

public class UpgradesSL {
    [XmlArray("upgrades"), XmlArrayItem("upgrade")] public SettingSL[] upgrades;
}

public class SettingSL {
    [XmlElement("modifier")] public com.fenbenix.td.affecting.modifiers.ModifierSL modifier;
    [XmlArray("abilities"), XmlArrayItem("ability")] public com.fenbenix.td.affecting.abilities.AbilitySL[] abilities;
    [XmlElement("fx")] public GameEntityFXSL fx;
    [XmlElement] public string bulletType;
    /// <summary>
    /// Has no XML attribute, so XmlSerializer maps it to an element named after the field.
    /// </summary>
    public com.fenbenix.td.affecting.abilities.AbilitySL[] defaultAbilities;

    [XmlElement("unlock_prerequisite")]
    public com.fenbenix.td.prerequisits.PrerequisiteSL unlock_prerequisite = new com.fenbenix.td.prerequisits.PrerequisiteSL();

    /// <summary>
    /// Scans from the end, so the last entry of a duplicated type wins; returns null when there are
    /// no abilities.
    /// </summary>
    public com.fenbenix.td.affecting.abilities.AbilitySL GetAbilityByType(AbilityTypes type) {
        if(abilities == null) return null;

        for(int i = abilities.Length - 1; i >= 0; --i) {
            if(abilities[i].settings.abilityType == type) return abilities[i];
        }
        return null;
    }

    /// <summary>
    /// Builds instances in reverse array order, or returns null when there are no abilities;
    /// GetCloneAbilities does the same using GetAbilityClone.
    /// </summary>
    public System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility> GetAbilities() {
        if(abilities == null) return null;

        System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility> ret = new System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility>();
        for(int i = abilities.Length - 1; i >= 0; --i) {
            ret.Add(abilities[i].GetAbility());
        }
        return ret;
    }

    public System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility> GetCloneAbilities() {
        if(abilities == null) return null;

        System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility> ret = new System.Collections.Generic.List<com.fenbenix.td.affecting.abilities.IAbility>();
        for(int i = abilities.Length - 1; i >= 0; --i) {
            ret.Add(abilities[i].GetAbilityClone());
        }
        return ret;
    }
}
