/*
 * Defines the XML shape of the talent tree. TalentsSL is the root: it holds a name, a list of
 * level numbers and an array of TalentSL, and it finds a talent by uniqueName through a dictionary
 * built on the first lookup. Each TalentSL stores its prices and minimum player level in
 * SecureInt32 wrappers behind int properties. It also holds its layout position in the tree,
 * parent requirements, the game entities it targets, and per-level descriptions. Each
 * TalentDescriptionSL carries localization keys, an optional ModifierSL and a list of abilities
 * for one level.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;
using System.Collections.Generic;
namespace com.fenbenix.td.talents {
    [Serializable]
    public class TalentsSL 
    {
        [XmlAttribute("name")]
        public string name;
        
        [XmlArray("levels")]
        [XmlArrayItem(typeof(int), ElementName="level")]
        public int[] levels;
        
        [XmlArray("data")]
        [XmlArrayItem(typeof(TalentSL), ElementName="item")]
        public TalentSL[] talents;
        
        /// <summary>
        /// Built once from talents and never rebuilt, so replacing the talents array afterwards
        /// leaves lookups pointing at the old entries.
        /// </summary>
        Dictionary<string, TalentSL> _talentsDict;
        
        /// <summary>
        /// Dictionary.Add throws ArgumentException if two talents share a uniqueName, and
        /// ArgumentNullException if a uniqueName is null. A null name argument makes TryGetValue
        /// throw. An unknown name returns null.
        /// </summary>
        public TalentSL GetTalentWithName(string name) 
        {
            if (this.talents == null) return null;
            if (_talentsDict == null) {
                _talentsDict = new Dictionary<string, TalentSL>();
                foreach (TalentSL tal in this.talents) {
                    _talentsDict.Add(tal.uniqueName, tal);
                }
            }

            TalentSL talent = null;
            _talentsDict.TryGetValue(name, out talent);
            return talent;
        }
    }
    
    [Serializable]
    public class TalentSL 
    {
        /// <summary>
        /// Each setter replaces its wrapper with a new SecureInt32 instead of changing it in place,
        /// and each getter unwraps the stored value.
        /// </summary>
        SecureInt32 _price = SecureInt32.Zero;
        SecureInt32 _unlockPrice = SecureInt32.Zero;
        SecureInt32 _minPlayerLevel = SecureInt32.Zero;
        
        [XmlAttribute("uniqueName")]
        public string uniqueName;
        
        [XmlAttribute("type")]
        public TalentsNameTypes type;
        
        [XmlAttribute("currency")]
        public Currency currency;
        
        [XmlAttribute("price")]
        public int price { get { return _price.Value; } set { _price = new SecureInt32(value); } }
        
        [XmlAttribute("unlockCurrency")]
        public Currency unlockCurrency;
        
        [XmlAttribute("unlockPrice")]
        public int unlockPrice { get { return _unlockPrice.Value; } set { _unlockPrice = new SecureInt32(value); } }
        
        [XmlAttribute("icon")]
        public string icon;
        
        [XmlAttribute("levelInColumn")]
        public int levelInColumn;
        
        [XmlAttribute("numColumn")]
        public int numColumn = 0;
        
        [XmlAttribute("positionInLine")]
        public int positionInLine = 0;
        
        [XmlAttribute("maxInLine")]
        public int maxInLine = 0;
        
        [XmlArray("requirement")]
        [XmlArrayItem(typeof(string), ElementName="parents")]
        public string[] requirement;
        
        [XmlArray("gameEntityTypes")]
        [XmlArrayItem(typeof(string), ElementName="type")]
        public string[] gameEntityTypes;
        
        [XmlArray("gameEntityNames")]
        [XmlArrayItem(typeof(string), ElementName="name")]
        public string[] gameEntityNames;
        
        [XmlArray("description")]
        [XmlArrayItem(typeof(TalentDescriptionSL), ElementName="level")]
        public TalentDescriptionSL[] description;
        
        [XmlAttribute("minPlayerLevel")]
        public int minPlayerLevel { get { return _minPlayerLevel.Value; } set { _minPlayerLevel = new SecureInt32(value); } }

        [XmlAttribute("kontagentType")]
        public TalentType talentKontagentType;
        
        /// <summary>
        /// Returns the localized text for the first description entry whose level matches, or null
        /// when none matches. description must be non-null, or the foreach throws
        /// NullReferenceException.
        /// </summary>
        public string GetDescriptionWithLevel(int level) 
        {
            foreach (var item in description) {
                if (item.level == level) {
                    return Localization.instance.Get(item.locKeyDescr);
                }
            }
            return null;
        }
    }

    [Serializable]
    public class TalentDescriptionSL 
    {
        /// <summary>
        /// Read from the XML attribute "index". GetDescriptionWithLevel compares this value with
        /// its level argument.
        /// </summary>
        [XmlAttribute("index")]
        public int level;
        
        [XmlAttribute("locKeyDescr")]
        public string locKeyDescr;
        
        [XmlAttribute("locKey")]
        public string locKey;
        
        /// <summary>
        /// Modifier applied at this talent level, stored in the serializable ModifierSL form. Its
        /// GetModifier method turns it into a runtime Modifier.
        /// </summary>
        [XmlElement(typeof(ModifierSL), ElementName="modifier")]
        public ModifierSL modifier;
        
        [XmlArray("abilities")]
        [XmlArrayItem(typeof(AbilitySL), ElementName="ability")]
        public AbilitySL[] talentAbilities;


    }
}
