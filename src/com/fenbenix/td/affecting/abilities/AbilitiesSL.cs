/*
 * Holds XML-loaded ability data and turns it into live abilities. AbilitiesSL wraps the list of
 * AbilitySL entries, and each AbilitySL carries an AbilitySettingsSL that Ability.CreateAbility
 * consumes, either as is or as a copy from CloneSettings. AbilitySettingsSL keeps most numbers in
 * SecureFloat and SecureInt32 fields behind plain float and int properties. XmlSerializer reads
 * and writes plain numbers through those properties, and the rest of the code reads them back the
 * same way. GetValueString picks one of those values as display text.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.affecting.abilities
{
	/// <summary>
	/// Root list object. The constructor's empty array keeps isEmpty working, returning true, when
	/// the XML has no abilities element.
	/// </summary>
	public class AbilitiesSL
	{
		[XmlArrayAttribute("abilities")]
		[XmlArrayItem("ability")]
		public AbilitySL[] abilities;

		public AbilitiesSL()
		{
			abilities = new AbilitySL[0];
		}

		/// <summary>
		/// True when the list has no entries; Length is never negative, so this is the same as
		/// Length == 0.
		/// </summary>
		public bool isEmpty
		{
			get { return abilities.Length <= 0; }
		}  
	}

    /// <summary>
    /// One ability entry: an hps_percent attribute next to the settings element.
    /// </summary>
    public class AbilitySL
	{
    	[XmlAttribute("hps_percent")]
    	public float hps_percent = 0f;

		[XmlElement("settings")]
		public AbilitySettingsSL settings;

        /// <summary>
        /// Settings are created up front, so GetAbility has an object to pass even when the entry
        /// has no settings element.
        /// </summary>
        public AbilitySL()
		{
            settings = new AbilitySettingsSL();
		}

        /// <summary>
        /// Hands the factory the loaded settings object itself, so the ability and this entry refer
        /// to the same settings instance.
        /// </summary>
        public IAbility GetAbility()
        {
            return Ability.CreateAbility(settings);
        }

        /// <summary>
        /// Hands the factory a fresh copy from CloneSettings, so changes to that copy's fields
        /// leave this entry untouched; arrays and fx are still shared with the source.
        /// </summary>
        public IAbility GetAbilityClone()
        {
            return Ability.CreateAbility(settings.CloneSettings());
        }
	}

    /// <summary>
    /// Effect reference: the element's text becomes defaultName, exposed read-only as Name, and
    /// duration and follow come from attributes of the same element.
    /// </summary>
    public class AbilityFXSL
    {
        [XmlAttribute("duration")]
        public float duration = 0;

        [XmlAttribute("follow")]
        public bool follow = false;

        [XmlText]
        public string defaultName;

        public string Name { get { return defaultName; } }
    }

    /// <summary>
    /// Settings for one ability. Each public numeric property converts between a plain value and
    /// its private secure field, and every set creates a new wrapper.
    /// </summary>
    public class AbilitySettingsSL
    {
        [XmlElement("entityTypeFilter")]
        public string entityTypeFilter;

        [NonSerialized]
        [XmlElement("abilityType")]
        public AbilityTypes abilityType;

        [XmlElement("trigger")]
        public AbilityTriggers trigger;

        [XmlElement("spawnEnemyType")]
        public string spawnEnemyType;

        [XmlElement("stepCount")]
        public int stepCount = 0;

        [XmlElement("isAbsolute")]
        public bool isAbsolute = false;

        [XmlElement("notReplaceable")]
        public bool notReplaceable = false;

        [NonSerialized]
        [XmlElement("deminishAbility")]
        public AbilityTypes deminishAbility;

        [NonSerialized]
        [XmlArrayAttribute("abilitiesList")]
        [XmlArrayItem(typeof(AbilityTypes), ElementName = "ability")]
        public AbilityTypes[] abilitiesList;

        [XmlElement(typeof(ModifierSL), ElementName = "boosterModifier")]
        public ModifierSL boosterModifier;

        [XmlElement("fx")]
        public AbilityFXSL fx;

        [XmlArrayAttribute("sfx")]
        [XmlArrayItem(typeof(GameEntitySFXSL), ElementName = "event")]
        public GameEntitySFXSL[] sfx;

        [XmlElement(typeof(NotificationSL), ElementName = "notification")]
        public NotificationSL notification;

        /// <summary>
        /// Each wrapper starts at Zero, so any element absent from the XML reads back as 0 through
        /// its property.
        /// </summary>
        private SecureFloat _healthPercent = SecureFloat.Zero;
        [XmlElement("healthPercent")]
        public float healthPercent { get { return _healthPercent.Value; } set { _healthPercent = new SecureFloat(value); } }

        private SecureFloat _speedPercent = SecureFloat.Zero;
        [XmlElement("speedPercent")]
        public float speedPercent { get { return _speedPercent.Value; } set { _speedPercent = new SecureFloat(value); } }

        private SecureFloat _healthReal = SecureFloat.Zero;
        [XmlElement("healthReal")]
        public float healthReal { get { return _healthReal.Value; } set { _healthReal = new SecureFloat(value); } }

        private SecureFloat _speedReal = SecureFloat.Zero;
        [XmlElement("speedReal")]
        public float speedReal { get { return _speedReal.Value; } set { _speedReal = new SecureFloat(value); } }

        private SecureFloat _tickDuration = SecureFloat.Zero;
        [XmlElement("tickDuration")]
        public float tickDuration { get { return _tickDuration.Value; } set { _tickDuration = new SecureFloat(value); } }

        private SecureFloat _tickCount = SecureFloat.Zero;
        [XmlElement("tickCount")]
        public float tickCount { get { return _tickCount.Value; } set { _tickCount = new SecureFloat(value); } }

        private SecureFloat _tickSize = SecureFloat.Zero;
        [XmlElement("tickSize")]
        public float tickSize { get { return _tickSize.Value; } set { _tickSize = new SecureFloat(value); } }

        private SecureFloat _chance = SecureFloat.Zero;
        [XmlElement("chance")]
        public float chance { get { return _chance.Value; } set { _chance = new SecureFloat(value); } }

        private SecureFloat _radius = SecureFloat.Zero;
        [XmlElement("radius")]
        public float radius { get { return _radius.Value; } set { _radius = new SecureFloat(value); } }

        private SecureFloat _durationSeconds = SecureFloat.Zero;
        [XmlElement("durationSeconds")]
        public float durationSeconds { get { return _durationSeconds.Value; } set { _durationSeconds = new SecureFloat(value); } }

        private SecureFloat _goldReal = SecureFloat.Zero;
        [XmlElement("goldReal")]
        public float goldReal { get { return _goldReal.Value; } set { _goldReal = new SecureFloat(value); } }

        private SecureFloat _goldPercent = SecureFloat.Zero;
        [XmlElement("goldPercent")]
        public float goldPercent { get { return _goldPercent.Value; } set { _goldPercent = new SecureFloat(value); } }

        private SecureInt32 _spawnEnemyCount = SecureInt32.Zero;
        [XmlElement("spawnEnemyCount")]
        public int spawnEnemyCount { get { return _spawnEnemyCount.Value; } set { _spawnEnemyCount = new SecureInt32(value); } }

        private SecureFloat _spawnEnemyDelay = SecureFloat.Zero;
        [XmlElement("spawnEnemyDelay")]
        public float spawnEnemyDelay { get { return _spawnEnemyDelay.Value; } set { _spawnEnemyDelay = new SecureFloat(value); } }

        private SecureFloat _cooldown = SecureFloat.Zero;
        [XmlElement("cooldown")]
        public float cooldown { get { return _cooldown.Value; } set { _cooldown = new SecureFloat(value); } }

        /// <summary>
        /// Copies every field into a new instance. Secure values go wrapper to wrapper without
        /// passing through the properties. Arrays and fx are assigned by reference, so the clone
        /// shares them with the source.
        /// </summary>
        public AbilitySettingsSL CloneSettings()
        {
            AbilitySettingsSL clone = new AbilitySettingsSL();
            clone.abilityType = abilityType;
            clone.trigger = trigger;

            clone._healthPercent = _healthPercent;
            clone._speedPercent = _speedPercent;
            clone._healthReal = _healthReal;
            clone._speedReal = _speedReal;

            clone._tickDuration = _tickDuration;
            clone._tickCount = _tickCount;
            clone._tickSize = _tickSize;

            clone._chance = _chance;
            clone._cooldown = _cooldown;

            clone._radius = _radius;
            clone._durationSeconds = _durationSeconds;

            clone._goldReal = _goldReal;
            clone._goldPercent = _goldPercent;

            clone.isAbsolute = isAbsolute;

            clone.spawnEnemyType = spawnEnemyType;
            clone._spawnEnemyCount = _spawnEnemyCount;
            clone._spawnEnemyDelay = _spawnEnemyDelay;

            clone.abilitiesList = abilitiesList;

            clone.deminishAbility = deminishAbility;

            clone.fx = fx;
            clone.sfx = sfx;

            clone.notification = notification;
            clone.boosterModifier = boosterModifier;

            clone.stepCount = stepCount;
            clone.notReplaceable = notReplaceable;

            clone.entityTypeFilter = entityTypeFilter;

            return clone;
        }

        /// <summary>
        /// Returns the first non-zero value among healthPercent, speedPercent, healthReal and
        /// speedReal, checked in that order; the first two get a percent sign. For example,
        /// healthPercent 0 and speedPercent -25 give "-25%". Gold, radius and the other values are
        /// never consulted, and "0" comes back when all four are zero. Floats are formatted with
        /// the current culture.
        /// </summary>
        public string GetValueString()
        {
            if (healthPercent != 0f)
            {
                return healthPercent + "%";
            }
            if (speedPercent != 0f)
            {
                return speedPercent + "%";
            }

            if (healthReal != 0f)
            {
                return healthReal.ToString();
            }
            if (speedReal != 0f)
            {
                return speedReal.ToString();
            }
            return "0";
        }
    }
}
