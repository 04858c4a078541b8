/*
 * Describes one loadable resource entry as serialized settings: the name it is stored under, its
 * kind, a connection id and whether it is loaded at all. GetResourceObjectType maps the kind to
 * the class its data represents.
 */
using System;

using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.level;
using com.fenbenix.td.randomgroups;
using com.fenbenix.td.achieve;
using com.fenbenix.td.talents;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.appstore;
using com.fenbenix.td.social;
using com.fenbenix.td.hints;

namespace com.fenbenix.td.resource {
    /// <summary>
    /// Serializable, so arrays of these, such as ResourceManager.resourceSettings, can be stored as
    /// Unity fields.
    /// </summary>
    [Serializable]
	public class ResourceSetting
	{
		/// <summary>
		/// Key under which ResourceManager stores the loaded result and reports loading progress.
		/// </summary>
		public string resourceName;
		public ResourceTypes resourceType;
		public string connectionID;
        /// <summary>
        /// ResourceManager.Awake discards entries set to false, so they are never loaded.
        /// </summary>
        public bool download = true;

        /// <summary>
        /// Maps resourceType to its data class. Localization and any kind without a case fall back
        /// to String. DefaultProfile maps to DifferenceTreeNode rather than a class ending in SL. A
        /// new kind needs a case here, or it is typed as String.
        /// </summary>
        public Type GetResourceObjectType()
        {
            switch (resourceType)
            {
                case ResourceTypes.Achieves:
                    return typeof(AchievesSL);
                case ResourceTypes.Cards:
                    return typeof(CardsSL);
                case ResourceTypes.Credits:
                    return typeof(CreditsSL);
                case ResourceTypes.DefaultProfile:
                    return typeof(com.fenbenix.objectmodel.DifferenceTreeNode);
                case ResourceTypes.EncyclopediaStorySL:
                    return typeof(EncyclopediaStorySL);
                case ResourceTypes.GameEntity:
                    return typeof(GameEntitiesSL);
                case ResourceTypes.GlobalPreferences:
                    return typeof(PreferencesSL);
                case ResourceTypes.Hints:
                    return typeof(HintsSL);
                case ResourceTypes.Levels:
                    return typeof(LevelsSL);
                case ResourceTypes.Localization:
                    return typeof(String);
                case ResourceTypes.Random:
                    return typeof(RandomsSL);
                case ResourceTypes.RandomGroups:
                    return typeof(RandomGroupsSL);
                case ResourceTypes.RandomLevels:
                    return typeof(RandomMapsSL);
                case ResourceTypes.Shop:
                    return typeof(ShopCardsSL);
                case ResourceTypes.Talents:
                    return typeof(TalentsSL);
                case ResourceTypes.Tutorial:
                    return typeof(TutorialSL);
                case ResourceTypes.DamageTypes:
                    return typeof(DamageTypesSL);
                case ResourceTypes.ContextOffers:
                    return typeof(ContextOffersSL);
                case ResourceTypes.FacebookSettings:
                    return typeof(FacebookSettingsSL);
                case ResourceTypes.ArenaCards:
                    return typeof(ArenaCardsSL);
            }
            return typeof(String);
        }
	}
}
