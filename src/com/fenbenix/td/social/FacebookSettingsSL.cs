/*
 * Holds Facebook reward and sharing settings read from XML and turns a share entry into concrete
 * share text for a game object. GetByKey picks the entry for a ShareKeys value. GetTargetSetting
 * reads the named properties of a LevelStatistic, Card or Profile into a positional array. It
 * feeds that array to string.Format over the link and the localized name, caption, description and
 * picture templates, and returns a ShareSetting.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

namespace com.fenbenix.td.social
{
	public class FacebookSettingsSL
	{
		[XmlAttribute]
		public int frindsRequestReward = 0;
		[XmlAttribute]
		public int paidSharing = 0;

		[XmlAttribute]
		public int likeReward = 0;
		[XmlAttribute]
		public int sharingReward = 0;

		[XmlArray("sharing")]
		[XmlArrayItem("share")]
		public ShareSettingSL[] sharing = null;

		/// <summary>
		/// Linear search that returns the first entry with a matching key, or null when sharing is
		/// absent or has no match.
		/// </summary>
		public ShareSettingSL GetByKey(ShareKeys key)
		{
			if (sharing == null)
			{
				return null;
			}

			foreach (ShareSettingSL current in sharing)
			{
				if (current.key == key)
				{
					return current;
				}
			}

			return null;
		}
	}

	public class ShareSettingSL
	{
		//key for facebook share
		[XmlAttribute]
		public ShareKeys key;
		[XmlAttribute]
		public int price = 0;
		public string linkIOs;
		public string linkAndroid;
		public string linkFacebook;
		public string linkName;
		public string linkCaption;
		public string linkDescription;
		public string picture;

		/// <summary>
		/// Property paths whose values fill the template placeholders by position: properties[0]
		/// feeds {0}, properties[1] feeds {1}.
		/// </summary>
		[XmlArray("properties")]
		[XmlArrayItem("property")]
		public string[] properties = null;

		/// <summary>
		/// Returns linkAndroid, which GetTargetSetting uses as the link template.
		/// </summary>
		public string Link
		{
			get { return linkAndroid; }
		}

		/// <summary>
		/// Name-to-case maps shared by all instances, each built the first time its target type is
		/// handled.
		/// </summary>
		private static Dictionary<string, int> LevelStatisticPropertiesIndices;
		private static Dictionary<string, int> CardPropertiesIndices;
		private static Dictionary<string, int> ProfilePropertiesIndices;

		public ShareSetting GetTargetSetting(object target)
		{
			var result = new ShareSetting
			{
				key = key
			};

			object[] propertyValues = null;
			// A null target or an empty properties list skips extraction and falls to the
			// unformatted branch.
			if (target != null && properties != null && properties.Length > 0)
			{
				propertyValues = new object[properties.Length];

				if (target is LevelStatistic)
				{
					var levelStats = target as LevelStatistic;
					for (int i = 0; i < properties.Length; i++)
					{
						string propName = properties[i];
						if (propName != null)
						{
							if (LevelStatisticPropertiesIndices == null)
							{
								LevelStatisticPropertiesIndices = new Dictionary<string, int>(6)
								{
									{"LevelKey", 0},
									{"Mode", 1},
									{"LevelSL.name", 2},
									{"LevelSL.description", 3},
									{"Score", 4},
									{"Stars", 5}
								};
							}

							int variant;
							// A name not in the map leaves its slot null, which string.Format
							// renders as an empty string.
							if (LevelStatisticPropertiesIndices.TryGetValue(propName, out variant))
							{
								switch (variant)
								{
									case 0:
										propertyValues[i] = levelStats.LevelKey;
										break;
									case 1:
										propertyValues[i] = levelStats.Mode;
										break;
									case 2:
										// In a hard mode, the localized level name gets the
										// localized "#HEROIC_S" text appended after a space.
										propertyValues[i] = GameModesExpansions.IsHard(levelStats.Mode)
											? FacebookManager.RemoveTags(string.Format("{0} {1}", Localization.instance.Get(levelStats.LevelSL.name), Localization.instance.Get("#HEROIC_S")))
											: FacebookManager.RemoveTags(Localization.instance.Get(levelStats.LevelSL.name));
										break;
									case 3:
										propertyValues[i] = FacebookManager.RemoveTags(Localization.instance.Get(levelStats.LevelSL.description));
										break;
									case 4:
										propertyValues[i] = levelStats.Score;
										break;
									case 5:
										propertyValues[i] = levelStats.Stars;
										break;
								}
							}
						}
					}
				}
				else if (target is Card)
				{
					var card = target as Card;
					for (int i = 0; i < properties.Length; i++)
					{
						string propName = properties[i];
						if (propName != null)
						{
							if (CardPropertiesIndices == null)
							{
								CardPropertiesIndices = new Dictionary<string, int>(5)
								{
									{"Key", 0},
									{"EvolLevel", 1},
									{"FuseLevel", 2},
									{"Params.Title", 3},
									{"Params.Description", 4}
								};
							}

							int variant;
							if (CardPropertiesIndices.TryGetValue(propName, out variant))
							{
								switch (variant)
								{
									case 0:
										propertyValues[i] = card.Key.ToString();
										break;
									case 1:
										propertyValues[i] = card.EvolLevel;
										break;
									case 2:
										propertyValues[i] = card.FuseLevel;
										break;
									case 3:
										propertyValues[i] = card.Params.Title;
										break;
									case 4:
										propertyValues[i] = FacebookManager.RemoveTags(card.Params.Description);
										break;
								}
							}
						}
					}
				}
				else if (target is Profile)
				{
					var profile = target as Profile;
					for (int i = 0; i < properties.Length; i++)
					{
						string propName = properties[i];
						if (propName != null)
						{
							if (ProfilePropertiesIndices == null)
							{
								ProfilePropertiesIndices = new Dictionary<string, int>(3)
								{
									{"Name", 0},
									{"Level", 1},
									{"Score", 2}
								};
							}

							int variant;
							if (ProfilePropertiesIndices.TryGetValue(propName, out variant))
							{
								switch (variant)
								{
									case 0:
										propertyValues[i] = profile.Name;
										break;
									case 1:
										propertyValues[i] = profile.Level;
										break;
									case 2:
										propertyValues[i] = profile.Score;
										break;
								}
							}
						}
					}
				}
				else
				{
					// A target of any other type discards the array, so the templates are
					// localized but not formatted.
					propertyValues = null;
				}
			}

			if (propertyValues != null && propertyValues.Length > 0)
			{
				// Each template is formatted only when non-empty. For example, properties
				// ["LevelKey","Stars"] on a level with key "Level3" and 2 stars turn "{0}/{1}"
				// into "Level3/2". A placeholder index at or beyond properties.Length throws
				// FormatException.
				result.link = !string.IsNullOrEmpty(Link) ? string.Format(Link, propertyValues) : string.Empty;
				result.linkName = !string.IsNullOrEmpty(linkName) ? string.Format(Localization.instance.Get(linkName), propertyValues) : string.Empty;
				result.linkCaption = !string.IsNullOrEmpty(linkCaption) ? string.Format(Localization.instance.Get(linkCaption), propertyValues) : string.Empty;
				result.linkDescription = !string.IsNullOrEmpty(linkDescription) ? string.Format(Localization.instance.Get(linkDescription), propertyValues) : string.Empty;
				// The picture is lower-cased after formatting, so "{0}" with a first value of
				// "Fire" gives "fire".
				result.picture = !string.IsNullOrEmpty(picture) ? string.Format(Localization.instance.Get(picture), propertyValues).ToLower() : string.Empty;
			}
			else
			{
				// With no values, the link is used as it stands and the other fields are only
				// localized, so any placeholders stay literal.
				result.link = Link;
				result.linkName = Localization.instance.Get(linkName);
				result.linkCaption = Localization.instance.Get(linkCaption);
				result.linkDescription = Localization.instance.Get(linkDescription);
				result.picture = Localization.instance.Get(picture).ToLower();
			}

			return result;
		}
	}

	/// <summary>
	/// Resolved share content produced by GetTargetSetting, carrying the entry's key.
	/// </summary>
	public class ShareSetting
	{
		public ShareKeys key;
		public string link;
		public string linkName;
		public string linkCaption;
		public string linkDescription;
		public string picture;
	}
}
