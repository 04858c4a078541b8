/*
 * Stores a player profile in Unity PlayerPrefs and reads it back. Saving turns each selected part
 * of the profile into a JSON tree string by hand, encrypts it and writes it under a key made of a
 * prefix plus the part name. Loading reads the same keys, decrypts them, parses each one into a
 * DifferenceTreeNode and attaches all of them as children of the Main node. The shared Instance,
 * created by Init, holds the prefix, the derived encryption keys and two flags: one switches reads
 * and writes to a shared "one" prefix, and the other adds per-mode grind level data. A few small
 * values (sync hash, profile id, Facebook id) are stored as plain strings, and a failed
 * PlayerPrefs write wipes all prefs and then rewrites the whole current profile.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;
using UnityEngine;

namespace com.fenbenix.td.logic
{
	/// <summary>
	/// Singleton holding the key prefix and encryption keys. Instance stays null until Init runs,
	/// so every caller depends on Init having been called first.
	/// </summary>
	public class ProfileStorage
	{
		private const string PREFIX = "one";

		/// <summary>
		/// Per-user prefix for PlayerPrefs keys and the seed for _encryptKey. TryLoad reads it
		/// directly even when UserKey returns the shared prefix.
		/// </summary>
		private string _userKey;

		/// <summary>
		/// Key for data stored under _userKey. It is derived from the user key, plus the device
		/// identifier when the constructor is asked to use it.
		/// </summary>
		private string _encryptKey;

		/// <summary>
		/// Key for data stored under the shared "one" prefix, derived from the keychain UUID.
		/// EncryptString uses it for every write while _oneProfile is set.
		/// </summary>
		private string _oneEncryptKey;

		/// <summary>
		/// When true, UserKey returns the shared prefix, writes use _oneEncryptKey, and TryLoad
		/// removes any per-user parts it finds after reading them.
		/// </summary>
		private bool _oneProfile;

		/// <summary>
		/// When true, saving and loading also handle a LevelSL entry for each of the four random
		/// grind modes, stored under the prefix plus the mode name.
		/// </summary>
		private bool _saveGrinds;

		public static ProfileStorage Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// Prefix for every key written by this class. For example, with _userKey "abc" the Main
		/// part is stored under "abcMain", but with _oneProfile set it is stored under "oneMain".
		/// </summary>
		public string UserKey
		{
			get
			{
				if (!_oneProfile)
				{
					return _userKey;
				}
				return "one";
			}
		}

		private ProfileStorage(string userKey, bool oneProfile, bool useDeviceId, bool saveGrinds)
		{
			_saveGrinds = saveGrinds;
			_userKey = userKey;
			_oneProfile = oneProfile;
			// With useDeviceId the device identifier is mixed into the key. The key then depends
			// on the device, so data written with it can only be decrypted with the same
			// identifier.
			_encryptKey = ((!useDeviceId) ? SerializeUtility.MakeKey(32, 'f', _userKey) : SerializeUtility.MakeKey(32, 'f', _userKey, SystemInfo.deviceUniqueIdentifier));
			_oneEncryptKey = SerializeUtility.MakeKey(32, 'f', KeychainUUID.GetUUID());
		}

		/// <summary>
		/// Replaces any earlier instance. The new keys and prefix apply to every later call made
		/// through Instance.
		/// </summary>
		public static void Init(string userKey, bool oneProfile, bool useDeviceId, bool saveGrinds)
		{
			Instance = new ProfileStorage(userKey, oneProfile, useDeviceId, saveGrinds);
		}

		/// <summary>
		/// A null argument deletes the stored value instead of writing it. The write is not flushed
		/// here; a later PlayerPrefs.Save, such as the one in SaveProfile or Clear, persists it.
		/// </summary>
		public void SetResetSyncHash(string syncHash)
		{
			if (syncHash != null)
			{
				try
				{
					PlayerPrefs.SetString(UserKey + "ResetSyncHash", syncHash);
				}
				catch (PlayerPrefsException exception)
				{
					Debug.LogError("Can't save syncHash: " + exception);
					// The repair calls DeleteAll, so the value that just failed to save is lost
					// along with every other key.
					TryFixPlayerPrefs();
				}
			}
			else
			{
				PlayerPrefs.DeleteKey(UserKey + "ResetSyncHash");
			}
		}

		/// <summary>
		/// Stores the profile id under the prefix plus "ProfileId". It follows the same
		/// null-deletes and repair-on-failure rules as SetResetSyncHash.
		/// </summary>
		public void SetProfileId(string id)
		{
			if (id != null)
			{
				try
				{
					PlayerPrefs.SetString(UserKey + "ProfileId", id);
				}
				catch (PlayerPrefsException exception)
				{
					Debug.LogError("Can't save syncHash: " + exception);
					TryFixPlayerPrefs();
				}
			}
			else
			{
				PlayerPrefs.DeleteKey(UserKey + "ProfileId");
			}
		}

		/// <summary>
		/// Stores the Facebook id under the prefix plus "ResetFacebookId". A null argument removes
		/// it.
		/// </summary>
		public void SetFacebookId(string id)
		{
			if (id != null)
			{
				try
				{
					PlayerPrefs.SetString(UserKey + "ResetFacebookId", id);
				}
				catch (PlayerPrefsException exception)
				{
					Debug.LogError("Can't save syncHash: " + exception);
					TryFixPlayerPrefs();
				}
			}
			else
			{
				PlayerPrefs.DeleteKey(UserKey + "ResetFacebookId");
			}
		}

		/// <summary>
		/// Returns null when the key is absent, so a missing value can be told apart from a stored
		/// empty string. The prefix comes from UserKey, so switching _oneProfile changes which
		/// value is read.
		/// </summary>
		public string GetResetSyncHash()
		{
			if (PlayerPrefs.HasKey(UserKey + "ResetSyncHash"))
			{
				return PlayerPrefs.GetString(UserKey + "ResetSyncHash");
			}
			return null;
		}

		public string GetFacebookId()
		{
			if (PlayerPrefs.HasKey(UserKey + "ResetFacebookId"))
			{
				return PlayerPrefs.GetString(UserKey + "ResetFacebookId");
			}
			return null;
		}

		public string GetProfileId()
		{
			if (PlayerPrefs.HasKey(UserKey + "ProfileId"))
			{
				return PlayerPrefs.GetString(UserKey + "ProfileId");
			}
			return null;
		}

		/// <summary>
		/// Recovery after a PlayerPrefs write error. It deletes every PlayerPrefs key, including
		/// those not written by this class, then saves all parts of the live profile again if
		/// ProfileManager has one.
		/// </summary>
		private void TryFixPlayerPrefs()
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			if (ProfileManager.Instance != null && ProfileManager.Instance.Profile != null)
			{
				// SaveProfile with All reaches its own catch block, which calls this method again
				// if the rewrite also fails.
				SaveProfile(ProfileManager.Instance.Profile, ProfileParts.All);
			}
		}

		/// <summary>
		/// Returns true and a parsed tree when saved data exists, and false with diff null
		/// otherwise. Per-user data under _userKey is checked first and decrypted with _encryptKey.
		/// Only when it is absent and _oneProfile is set does the shared "one" data get read with
		/// _oneEncryptKey.
		/// </summary>
		public bool TryLoad(out DifferenceTreeNode diff)
		{
			diff = null;
			if (PlayerPrefs.HasKey(_userKey + ProfileParts.Main))
			{
				try
				{
					diff = GetProfileDiff(_userKey, _encryptKey);
				}
				finally
				{
					if (_oneProfile)
					{
						Clear(_userKey);
					}
				}
				return true;
			}
			if (_oneProfile && PlayerPrefs.HasKey("one" + ProfileParts.Main))
			{
				diff = GetProfileDiff("one", _oneEncryptKey);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds the loaded tree with the Main part as the root and every other part added as a
		/// child. StoryLevels, CurrentCollection, BufferCollection, Talents, PersonalShop,
		/// TowerDeck, MagicDeck, Achieves, TutorialSteps and GrindStatistics are parsed without any
		/// check. Arena, ContextShop, VideoRewardsCDs, Offers and Buffs are skipped when their
		/// stored string is missing or empty.
		/// </summary>
		private DifferenceTreeNode GetProfileDiff(string userKey, string encryptKey)
		{
			// GetEncryptString returns null for a missing key, so the Main part has to exist.
			// TryLoad checks that before calling this method.
			DifferenceTreeNode differenceTreeNode = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.Main, encryptKey));
			DifferenceTreeNode item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.StoryLevels, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.CurrentCollection, encryptKey));
			differenceTreeNode.Children.Add(item);
			string arenaJson = GetEncryptString(userKey + ProfileParts.Arena, encryptKey);
			if (!string.IsNullOrEmpty(arenaJson))
			{
				item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(arenaJson);
				differenceTreeNode.Children.Add(item);
			}
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.BufferCollection, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.Talents, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.PersonalShop, encryptKey));
			differenceTreeNode.Children.Add(item);
			string contextShopJson = GetEncryptString(userKey + ProfileParts.ContextShop, encryptKey);
			if (!string.IsNullOrEmpty(contextShopJson))
			{
				item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(contextShopJson);
				differenceTreeNode.Children.Add(item);
			}
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.TowerDeck, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.MagicDeck, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.Achieves, encryptKey));
			differenceTreeNode.Children.Add(item);
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.TutorialSteps, encryptKey));
			differenceTreeNode.Children.Add(item);
			string videoRewardsJson = GetEncryptString(userKey + ProfileParts.VideoRewardsCDs, encryptKey);
			if (!string.IsNullOrEmpty(videoRewardsJson))
			{
				item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(videoRewardsJson);
				differenceTreeNode.Children.Add(item);
			}
			string offersJson = GetEncryptString(userKey + ProfileParts.Offers, encryptKey);
			// A stored Offers string that contains a Remove action or the text "LoginCount" is
			// dropped. The Offers node is then left out of the tree entirely.
			if (offersJson != null && (offersJson.Contains("\"action\":\"Remove\"") || offersJson.Contains("LoginCount")))
			{
				offersJson = null;
			}
			if (!string.IsNullOrEmpty(offersJson))
			{
				item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(offersJson);
				differenceTreeNode.Children.Add(item);
			}
			string buffsJson = GetEncryptString(userKey + ProfileParts.Buffs, encryptKey);
			if (!string.IsNullOrEmpty(buffsJson))
			{
				item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(buffsJson);
				differenceTreeNode.Children.Add(item);
			}
			// The grind node is kept in item so the per-mode LevelSL children can be attached to
			// it next.
			item = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(GetEncryptString(userKey + ProfileParts.GrindStatistics, encryptKey));
			differenceTreeNode.Children.Add(item);
			if (_saveGrinds)
			{
				FillLevelSLForGrind(item, GameModes.RandomEasy, encryptKey);
				FillLevelSLForGrind(item, GameModes.RandomHard, encryptKey);
				FillLevelSLForGrind(item, GameModes.RandomMedium, encryptKey);
				FillLevelSLForGrind(item, GameModes.RandomSurvival, encryptKey);
			}
			return differenceTreeNode;
		}

		/// <summary>
		/// Finds the child of the grind node whose "Mode" value equals the mode name. It adds a
		/// "LevelSL" child whose Data is the raw stored string, which is null when nothing was
		/// saved. If no node matches the mode, nothing is added.
		/// </summary>
		private void FillLevelSLForGrind(DifferenceTreeNode grindsNode, GameModes mode, string encryptKey)
		{
			DifferenceTreeNode parentNodeForChild = grindsNode.GetParentNodeForChild("Mode", mode.ToString());
			if (parentNodeForChild != null)
			{
				parentNodeForChild.Children.Add(new DifferenceTreeNode
				{
					Name = "LevelSL",
					Data = LoadGrindLevelSL(mode, encryptKey)
				});
			}
		}

		/// <summary>
		/// Reads the value stored under the UserKey prefix plus the mode name, for example
		/// "oneRandomEasy". This is the same key that GetSaveProfile writes. Modes that are not
		/// random give null.
		/// </summary>
		private string LoadGrindLevelSL(GameModes mode, string encryptKey)
		{
			if (mode.IsRandom())
			{
				return GetEncryptString(UserKey + mode, encryptKey);
			}
			return null;
		}

		/// <summary>
		/// Uses the live profile from ProfileManager, which must already be set; there is no null
		/// check here.
		/// </summary>
		public void SaveCurrentProfile(ProfileParts part)
		{
			SaveProfile(ProfileManager.Instance.Profile, part);
		}

		/// <summary>
		/// Chooses which parts to save from a server action result. A full profile fetch, online or
		/// offline, saves every part after a few repairs. Any other result that has a model diff
		/// saves Main plus each part whose node name appears at depth 1 in the diff. A result with
		/// neither saves ProfileParts.None, which writes nothing.
		/// </summary>
		public void SaveCurrentProfile(ServerActionResult actionResult)
		{
			ProfileParts profileParts = ProfileParts.None;
			if (actionResult.Type == ServerActionTypes.GetProfile || actionResult.Type == ServerActionTypes.OfflineGetProfile)
			{
				profileParts = ProfileParts.All;
				// Achieves and talents are checked against the resource definitions before the
				// save, so the stored copy matches the repaired profile.
				ProfileHelper.FixAchieves(ProfileManager.Instance.Profile, ResourceManager.Instance.Achieves);
				ProfileHelper.FixTalents(ProfileManager.Instance.Profile, ResourceManager.Instance.Talents);
				// Each level returned by GetSurvivalToOpen is set to New before saving, so the
				// opened state is stored with the rest.
				foreach (LevelStatistic item in ProfileManager.Instance.Profile.GetSurvivalToOpen())
				{
					item.Status = LevelStatisticStates.New;
				}
				// Reaching the "Boss06Normal" progress level opens "Level01Hard" if it is still
				// Locked. A status that is already set is kept.
				if (ProfileManager.Instance.Profile.ProgressLevel == "Boss06Normal")
				{
					LevelStatistic storyLevel = ProfileManager.Instance.Profile.GetStoryLevel("Level01Hard");
					if (storyLevel.Status == LevelStatisticStates.Locked)
					{
						storyLevel.Status = LevelStatisticStates.New;
					}
				}
			}
			else if (actionResult.ModelDiff != null)
			{
				// Main is always included for a diff, even if the diff has no node for it.
				profileParts = ProfileParts.Main;
				if (actionResult.ModelDiff.ContainesNode("Offers", 1))
				{
					profileParts |= ProfileParts.Offers;
				}
				if (actionResult.ModelDiff.ContainesNode("Buffs", 1))
				{
					profileParts |= ProfileParts.Buffs;
				}
				if (actionResult.ModelDiff.ContainesNode("CurrentCollection", 1))
				{
					profileParts |= ProfileParts.CurrentCollection;
				}
				if (actionResult.ModelDiff.ContainesNode("Arena", 1))
				{
					profileParts |= ProfileParts.Arena;
				}
				if (actionResult.ModelDiff.ContainesNode("BufferCollection", 1))
				{
					profileParts |= ProfileParts.BufferCollection;
				}
				if (actionResult.ModelDiff.ContainesNode("Achieves", 1))
				{
					profileParts |= ProfileParts.Achieves;
				}
				if (actionResult.ModelDiff.ContainesNode("Talents", 1))
				{
					profileParts |= ProfileParts.Talents;
				}
				if (actionResult.ModelDiff.ContainesNode("StoryLevels", 1))
				{
					profileParts |= ProfileParts.StoryLevels;
				}
				if (actionResult.ModelDiff.ContainesNode("PersonalShop", 1))
				{
					profileParts |= ProfileParts.PersonalShop;
				}
				if (actionResult.ModelDiff.ContainesNode("ContextShop", 1))
				{
					profileParts |= ProfileParts.ContextShop;
				}
				if (actionResult.ModelDiff.ContainesNode("TowerDeck", 1))
				{
					profileParts |= ProfileParts.TowerDeck;
				}
				if (actionResult.ModelDiff.ContainesNode("MagicDeck", 1))
				{
					profileParts |= ProfileParts.MagicDeck;
				}
				if (actionResult.ModelDiff.ContainesNode("TutorialSteps", 1))
				{
					profileParts |= ProfileParts.TutorialSteps;
				}
				if (actionResult.ModelDiff.ContainesNode("Grinds", 1))
				{
					profileParts |= ProfileParts.Grinds;
				}
				if (actionResult.ModelDiff.ContainesNode("VideoRewardsCDs", 1))
				{
					profileParts |= ProfileParts.VideoRewardsCDs;
				}
			}
			SaveCurrentProfile(profileParts);
		}

		/// <summary>
		/// Returns a map from PlayerPrefs key to encrypted part string, one entry for each flag set
		/// in part. For example, Main | Offers with UserKey "one" gives the keys "oneMain" and
		/// "oneOffers". Grind LevelSL entries are keyed by mode name, not part name, and are added
		/// only when _saveGrinds is set.
		/// </summary>
		public Dictionary<string, string> GetSaveProfile(ProfileParts part, Profile profile)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			if ((part & ProfileParts.Main) != 0)
			{
				// Every value passes through EncryptString, which uses the shared key while
				// _oneProfile is set. TryLoad's shared path decrypts with that same key.
				dictionary.Add(UserKey + ProfileParts.Main, EncryptString(GetMainPartString(profile)));
			}
			if ((part & ProfileParts.Offers) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.Offers, EncryptString(GetOffersPartString(profile)));
			}
			if ((part & ProfileParts.Buffs) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.Buffs, EncryptString(GetBuffsPartString(profile)));
			}
			if ((part & ProfileParts.StoryLevels) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.StoryLevels, EncryptString(GetStoryLevelsPartString(profile)));
			}
			if ((part & ProfileParts.CurrentCollection) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.CurrentCollection, EncryptString(GetCurrentCollectionPartString(profile)));
			}
			if ((part & ProfileParts.Arena) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.Arena, EncryptString(GetArenaPartString(profile)));
			}
			if ((part & ProfileParts.BufferCollection) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.BufferCollection, EncryptString(GetBufferCollectionPartString(profile)));
			}
			if ((part & ProfileParts.Talents) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.Talents, EncryptString(GetTalentsPartString(profile)));
			}
			if ((part & ProfileParts.PersonalShop) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.PersonalShop, EncryptString(GetPersonalShopPartString(profile)));
			}
			if ((part & ProfileParts.ContextShop) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.ContextShop, EncryptString(GetContextShopPartString(profile)));
			}
			if ((part & ProfileParts.TowerDeck) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.TowerDeck, EncryptString(GetDeckPartString(profile, CardCategories.Tower)));
			}
			if ((part & ProfileParts.MagicDeck) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.MagicDeck, EncryptString(GetDeckPartString(profile, CardCategories.Magic)));
			}
			if ((part & ProfileParts.Achieves) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.Achieves, EncryptString(GetAchievesPartString(profile)));
			}
			if ((part & ProfileParts.TutorialSteps) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.TutorialSteps, EncryptString(GetTutorialStepsPartString(profile)));
			}
			if ((part & ProfileParts.GrindStatistics) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.GrindStatistics, EncryptString(GetGrindStatisticsPartString(profile)));
			}
			if ((part & ProfileParts.VideoRewardsCDs) != 0)
			{
				dictionary.Add(UserKey + ProfileParts.VideoRewardsCDs, EncryptString(GetVideoRewardsPartString(profile)));
			}
			if (_saveGrinds)
			{
				if ((part & ProfileParts.GrindLevelSLEasy) != 0)
				{
					dictionary.Add(UserKey + GameModes.RandomEasy, EncryptString(GetGrindLevelSLPartString(profile, GameModes.RandomEasy)));
				}
				if ((part & ProfileParts.GrindLevelSLMedium) != 0)
				{
					dictionary.Add(UserKey + GameModes.RandomMedium, EncryptString(GetGrindLevelSLPartString(profile, GameModes.RandomMedium)));
				}
				if ((part & ProfileParts.GrindLevelSLHard) != 0)
				{
					dictionary.Add(UserKey + GameModes.RandomHard, EncryptString(GetGrindLevelSLPartString(profile, GameModes.RandomHard)));
				}
				if ((part & ProfileParts.GrindLevelSLSurvival) != 0)
				{
					dictionary.Add(UserKey + GameModes.RandomSurvival, EncryptString(GetGrindLevelSLPartString(profile, GameModes.RandomSurvival)));
				}
			}
			// BackUp runs here only when the exact value All is requested, not for any other
			// combination of flags.
			if (part == ProfileParts.All)
			{
				BackUp();
			}
			return dictionary;
		}

		/// <summary>
		/// Writes every entry and then flushes once with PlayerPrefs.Save. An empty map returns
		/// before any write or flush. If any write throws PlayerPrefsException, all prefs are wiped
		/// and the full current profile is rewritten.
		/// </summary>
		public void SaveProfile(Dictionary<string, string> profileParts, bool allProfile)
		{
			if (allProfile)
			{
				BackUp();
			}
			if (profileParts.Count <= 0)
			{
				return;
			}
			try
			{
				foreach (KeyValuePair<string, string> profilePart in profileParts)
				{
					SetString(profilePart.Key, profilePart.Value);
				}
				PlayerPrefs.Save();
			}
			catch (PlayerPrefsException exception)
			{
				Debug.LogError("Can't save profile: " + exception);
				TryFixPlayerPrefs();
			}
		}

		/// <summary>
		/// The All check is an exact comparison, so only a full save also passes true for
		/// allProfile.
		/// </summary>
		public void SaveProfile(Profile profile, ProfileParts part)
		{
			SaveProfile(GetSaveProfile(part, profile), part == ProfileParts.All);
		}

		public void BackUp()
		{
		}

		/// <summary>
		/// Deletes the part keys under the current UserKey and always returns false.
		/// </summary>
		public bool TrySetLastBackUp()
		{
			Clear(UserKey);
			return false;
		}

		/// <summary>
		/// Deletes the part keys stored under the given prefix and flushes. The sync hash, profile
		/// id and Facebook id keys are not touched.
		/// </summary>
		private void Clear(string userKey)
		{
			PlayerPrefs.DeleteKey(userKey + ProfileParts.Main);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.Offers);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.StoryLevels);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.CurrentCollection);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.Arena);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.BufferCollection);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.Talents);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.PersonalShop);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.ContextShop);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.TowerDeck);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.MagicDeck);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.Achieves);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.TutorialSteps);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.GrindStatistics);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.GrindLevelSLEasy);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.GrindLevelSLMedium);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.GrindLevelSLHard);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.GrindLevelSLSurvival);
			PlayerPrefs.DeleteKey(userKey + ProfileParts.VideoRewardsCDs);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Returns null when the key is missing. An empty stored string is returned as is, without
		/// decrypting. Callers depend on both cases to skip optional parts.
		/// </summary>
		private string GetEncryptString(string key, string encryptKey)
		{
			string text = null;
			if (PlayerPrefs.HasKey(key))
			{
				text = PlayerPrefs.GetString(key);
			}
			if (!string.IsNullOrEmpty(text))
			{
				text = SerializeUtility.Decrypt(text, encryptKey);
			}
			return text;
		}

		private string EncryptString(string str)
		{
			// Null and empty strings pass through unencrypted. An empty grind LevelSL or an empty
			// part therefore stays readable as empty on load.
			return string.IsNullOrEmpty(str) ? str : SerializeUtility.Encrypt(str, _oneProfile ? _oneEncryptKey : _encryptKey);
		}

		private void SetString(string key, string str)
		{
			PlayerPrefs.SetString(key, str);
		}

		private void SetEncryptString(string key, string str)
		{
			SetString(key, EncryptString(str));
		}

		/// <summary>
		/// Builds the whole profile as one tree: the Main node's children, then every other part as
		/// a further child of the same array, separated by commas. Grind LevelSL data is not
		/// included. StartMainPart is called with coma true so the first appended part follows a
		/// comma, and the final "]}" closes the array and node it opened.
		/// </summary>
		public string GetProfileString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			StartMainPart(profile, stringBuilder, coma: true);
			stringBuilder.Append(GetOffersPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetBuffsPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetStoryLevelsPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetCurrentCollectionPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetArenaPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetBufferCollectionPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetTalentsPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetPersonalShopPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetContextShopPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetVideoRewardsPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetDeckPartString(profile, CardCategories.Tower));
			stringBuilder.Append(",");
			stringBuilder.Append(GetDeckPartString(profile, CardCategories.Magic));
			stringBuilder.Append(",");
			stringBuilder.Append(GetAchievesPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetTutorialStepsPartString(profile));
			stringBuilder.Append(",");
			stringBuilder.Append(GetGrindStatisticsPartString(profile));
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Opens the Profile node and its children array and appends the main properties. The array
		/// is left open for the caller to close. coma only controls the comma after the last entry,
		/// Daily, and decides whether more children can follow. Name, FacebookName and the two URL
		/// fields go through ToJSONString first; other values are inserted as they are.
		/// </summary>
		private void StartMainPart(Profile profile, System.Text.StringBuilder sb, bool coma)
		{
			sb.Append("{\"name\":\"Profile\",\"children\":[");
			AppendProperty("Id", profile.Id, sb, coma: true);
			AppendProperty("Name", SerializeUtility.ToJSONString(profile.Name), sb, coma: true);
			AppendProperty("FacebookName", SerializeUtility.ToJSONString(profile.FacebookName), sb, coma: true);
			AppendProperty("AvatarURL", SerializeUtility.ToJSONString(profile.AvatarURL), sb, coma: true);
			AppendProperty("FacebookAvatarURL", SerializeUtility.ToJSONString(profile.FacebookAvatarURL), sb, coma: true);
			AppendProperty("Score", profile.Score.ToString(), sb, coma: true);
			AppendProperty("EventScore", profile.EventScore.ToString(), sb, coma: true);
			AppendProperty("Level", profile.Level.ToString(), sb, coma: true);
			AppendProperty("Exp", profile.Exp.ToString(), sb, coma: true);
			AppendProperty("Silver", profile.Silver.ToString(), sb, coma: true);
			AppendProperty("Gold", profile.Gold.ToString(), sb, coma: true);
			AppendProperty("Real", profile.Real.ToString(), sb, coma: true);
			AppendProperty("CardLimit", profile.CardLimit.ToString(), sb, coma: true);
			AppendProperty("ProgressLevel", profile.ProgressLevel, sb, coma: true);
			AppendProperty("DailyProgress", profile.DailyProgress.ToString(), sb, coma: true);
			AppendProperty("DailySharing", profile.DailySharing, sb, coma: true);
			AppendProperty("SyncHash", profile.SyncHash, sb, coma: true);
			AppendProperty("LastLevel", profile.LastLevel, sb, coma: true);
			AppendProperty("LastMode", profile.LastMode.ToString(), sb, coma: true);
			AppendProperty("FacebookId", profile.FacebookId, sb, coma: true);
			AppendProperty("CurrentOffer", profile.CurrentOffer, sb, coma: true);
			AppendProperty("Flags", profile.Flags.ToString(), sb, coma: true);
			// These two counters are read through profile.Get with a default of 0, so a profile
			// without them still writes "0".
			AppendProperty("RateWinsCounter", profile.Get("RateWinsCounter", 0).ToString(), sb, coma: true);
			AppendProperty("FacebookLikeWinsCounter", profile.Get("FacebookLikeWinsCounter", 0).ToString(), sb, coma: true);
			AppendProperty("TestKA", profile.TestKA.ToString(), sb, coma: true);
			AppendLoot("Loot", profile.Loot, sb, coma: true);
			AppendLoot("Daily", profile.Daily, sb, coma);
		}

		/// <summary>
		/// Closes the array right after the main properties, so the stored Main part has no other
		/// parts inside it.
		/// </summary>
		private string GetMainPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			StartMainPart(profile, stringBuilder, coma: false);
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The Offers node holds two properties and then two Set lists, OfferStates and
		/// TriggerCounters. A null dictionary produces an empty list instead of leaving the node
		/// out.
		/// </summary>
		private string GetOffersPartString(Profile profile)
		{
			Offers offers = profile.Offers;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Offers\",\"children\":[");
			AppendProperty("LastLoginDay", offers.LastLoginDay.ToString(), stringBuilder, coma: true);
			AppendProperty("LastContextOffer", offers.LastContextOffer.ToString(), stringBuilder, coma: true);
			stringBuilder.Append("{\"name\":\"OfferStates\",\"action\":\"Set\",\"children\":[");
			UpdatableDictionary<Cards, OfferState> offerStates = offers.OfferStates;
			if (offerStates != null)
			{
				// The first flag puts commas only between entries. With three offer states, the
				// output is three objects joined by two commas.
				bool first = true;
				foreach (OfferState value in offerStates.Values)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"OfferState\",\"children\":[");
					AppendProperty("Key", value.Key.ToString(), stringBuilder, coma: true);
					AppendProperty("BuyCount", value.BuyCount.ToString(), stringBuilder, coma: true);
					AppendProperty("Off", value.Off.ToString(), stringBuilder, coma: true);
					AppendProperty("AgeCounter", value.AgeCounter.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			stringBuilder.Append(",");
			stringBuilder.Append("{\"name\":\"TriggerCounters\",\"action\":\"Set\",\"children\":[");
			UpdatableDictionary<string, TriggerCounter> triggerCounters = offers.TriggerCounters;
			if (triggerCounters != null)
			{
				bool firstCounter = true;
				foreach (TriggerCounter counter in triggerCounters.Values)
				{
					if (!firstCounter)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"TriggerCounter\",\"children\":[");
					AppendProperty("Name", counter.Name, stringBuilder, coma: true);
					AppendProperty("Counter", counter.Counter.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					firstCounter = false;
				}
			}
			stringBuilder.Append("]}");
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The card collection is written with a trailing comma because CardDropCounters follows it
		/// in the same children array.
		/// </summary>
		private string GetArenaPartString(Profile profile)
		{
			Arena arena = profile.Arena;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Arena\",\"children\":[");
			AppendCards("CardCollection", arena.CardCollection.Values, stringBuilder, coma: true);
			stringBuilder.Append("{\"name\":\"CardDropCounters\",\"action\":\"Set\",\"children\":[");
			UpdatableDictionary<string, CardDropCounter> cardDropCounters = arena.CardDropCounters;
			if (cardDropCounters != null)
			{
				bool first = true;
				foreach (CardDropCounter value in cardDropCounters.Values)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"CardDropCounter\",\"children\":[");
					AppendProperty("Name", value.Name, stringBuilder, coma: true);
					AppendProperty("Counter", value.Counter.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// MinProgress and MaxProgress are written only when non-empty. Currency is always written
		/// last without a comma, so any optional entries before it are correctly separated.
		/// </summary>
		private string GetBuffsPartString(Profile profile)
		{
			UpdatableDictionary<string, Buff> buffs = profile.Buffs;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Buffs\",\"action\":\"Set\",\"children\":[");
			if (buffs != null && buffs.Count > 0)
			{
				bool first = true;
				foreach (Buff value in buffs.Values)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"Buff\",\"children\":[");
					AppendProperty("Name", value.Name, stringBuilder, coma: true);
					AppendProperty("Cards", value.Cards.ToString(), stringBuilder, coma: true);
					AppendProperty("EndTime", value.EndTime.ToString(), stringBuilder, coma: true);
					AppendProperty("Price", value.Price.ToString(), stringBuilder, coma: true);
					if (!string.IsNullOrEmpty(value.MinProgress))
					{
						AppendProperty("MinProgress", value.MinProgress, stringBuilder, coma: true);
					}
					if (!string.IsNullOrEmpty(value.MaxProgress))
					{
						AppendProperty("MaxProgress", value.MaxProgress, stringBuilder, coma: true);
					}
					AppendProperty("Currency", value.Currency.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Story levels use the Update action, while most other list parts use Set.
		/// </summary>
		private string GetStoryLevelsPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"StoryLevels\",\"action\":\"Update\",\"children\":[");
			bool first = true;
			foreach (LevelStatistic value in profile.StoryLevels.Values)
			{
				// Locked levels are left out, so only opened or played levels are stored. On
				// load, missing levels keep their defaults.
				if (value.Status != LevelStatisticStates.Locked)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"LevelStatistic\",\"children\":[");
					AppendProperty("LevelKey", value.LevelKey, stringBuilder, coma: true);
					AppendProperty("Mode", value.Mode.ToString(), stringBuilder, coma: true);
					AppendProperty("Score", value.Score.ToString(), stringBuilder, coma: true);
					AppendProperty("Wins", value.Wins.ToString(), stringBuilder, coma: true);
					AppendProperty("Loses", value.Loses.ToString(), stringBuilder, coma: true);
					AppendProperty("GamesCount", value.GamesCount.ToString(), stringBuilder, coma: true);
					AppendProperty("Stars", value.Stars.ToString(), stringBuilder, coma: true);
					AppendProperty("Status", value.Status.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The whole part is a single AppendCards node with no trailing comma, so the result is one
		/// complete JSON object.
		/// </summary>
		private string GetCurrentCollectionPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			AppendCards("CurrentCollection", profile.CurrentCollection.Values, stringBuilder, coma: false);
			return stringBuilder.ToString();
		}

		private string GetBufferCollectionPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			AppendCards("BufferCollection", profile.BufferCollection.Values, stringBuilder, coma: false);
			return stringBuilder.ToString();
		}

		private string GetTalentsPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Talents\",\"action\":\"Update\",\"children\":[");
			bool first = true;
			foreach (Talent value in profile.Talents.Values)
			{
				if (!first)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("{\"name\":\"Talent\",\"children\":[");
				AppendProperty("Key", value.Key, stringBuilder, coma: true);
				AppendProperty("Level", value.Level.ToString(), stringBuilder, coma: true);
				AppendProperty("Status", value.Status.ToString(), stringBuilder, coma: false);
				stringBuilder.Append("]}");
				first = false;
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		private string GetPersonalShopPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			AppendCards("PersonalShop", profile.PersonalShop.Values, stringBuilder, coma: false);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// A null or empty context shop still produces an empty ContextShop Set node.
		/// </summary>
		private string GetContextShopPartString(Profile profile)
		{
			UpdatableDictionary<string, ContextOffer> contextShop = profile.ContextShop;
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"ContextShop\",\"action\":\"Set\",\"children\":[");
			if (contextShop != null && contextShop.Count > 0)
			{
				bool first = true;
				foreach (ContextOffer value in contextShop.Values)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"ContextOffer\",\"children\":[");
					AppendProperty("Key", value.Key.ToString(), stringBuilder, coma: true);
					AppendProperty("ExpireTime", value.ExpireTime.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Each deck slot stores only its index and card id.
		/// </summary>
		private string GetDeckPartString(Profile profile, CardCategories category)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"");
			// The node name treats any category other than Tower as Magic, as the switch below
			// does.
			stringBuilder.Append((category != CardCategories.Tower) ? "MagicDeck" : "TowerDeck");
			stringBuilder.Append("\",\"action\":\"Set\",\"children\":[");
			ICollection<DeckSlot> collection;
			switch (category)
			{
			default:
				collection = profile.MagicDeck.Values;
				break;
			case CardCategories.Tower:
				collection = profile.TowerDeck.Values;
				break;
			}
			bool first = true;
			foreach (DeckSlot item in collection)
			{
				if (!first)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("{\"name\":\"Slot\",\"children\":[");
				AppendProperty("Index", item.Index.ToString(), stringBuilder, coma: true);
				AppendProperty("CardId", item.CardId, stringBuilder, coma: false);
				stringBuilder.Append("]}");
				first = false;
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		private string GetAchievesPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Achieves\",\"action\":\"Update\",\"children\":[");
			bool first = true;
			foreach (Achieve value in profile.Achieves.Values)
			{
				if (!first)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("{\"name\":\"Achieve\",\"children\":[");
				AppendProperty("Key", value.Key, stringBuilder, coma: true);
				AppendProperty("Progress", value.Progress.ToString(), stringBuilder, coma: true);
				AppendProperty("LastModify", value.LastModify.ToString(), stringBuilder, coma: true);
				AppendProperty("Completed", value.Completed.ToString(), stringBuilder, coma: false);
				stringBuilder.Append("]}");
				first = false;
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		private string GetTutorialStepsPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"TutorialSteps\",\"action\":\"Set\",\"children\":[");
			bool first = true;
			foreach (TutorialStep value in profile.TutorialSteps.Values)
			{
				if (!first)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("{\"name\":\"Step\",\"children\":[");
				AppendProperty("Id", value.Id, stringBuilder, coma: true);
				AppendProperty("Completed", value.Completed.ToString(), stringBuilder, coma: false);
				stringBuilder.Append("]}");
				first = false;
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Returns null when there is no cooldown dictionary. EncryptString passes the null on, and
		/// the loader skips this part when its stored string is missing or empty.
		/// </summary>
		private string GetVideoRewardsPartString(Profile profile)
		{
			if (profile.VideoRewardsCDs == null)
			{
				return null;
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"VideoRewardsCDs\",\"action\":\"Set\",\"children\":[");
			bool first = true;
			foreach (VideoRewardCD value in profile.VideoRewardsCDs.Values)
			{
				if (!first)
				{
					stringBuilder.Append(",");
				}
				stringBuilder.Append("{\"name\":\"VideoRewardCD\",\"children\":[");
				AppendProperty("Key", value.Key.ToString(), stringBuilder, coma: true);
				AppendProperty("Cooldown", value.Cooldown.ToString(), stringBuilder, coma: false);
				stringBuilder.Append("]}");
				first = false;
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Written under the node name "Grinds", although the storage key uses the GrindStatistics
		/// part name. As with story levels, locked entries are skipped. LevelSL is not part of this
		/// string; when _saveGrinds is set it is stored per mode under separate keys.
		/// </summary>
		private string GetGrindStatisticsPartString(Profile profile)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{\"name\":\"Grinds\",\"action\":\"Set\",\"children\":[");
			bool first = true;
			foreach (LevelStatistic value in profile.Grinds.Values)
			{
				if (value.Status != LevelStatisticStates.Locked)
				{
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append("{\"name\":\"LevelStatistic\",\"children\":[");
					AppendProperty("LevelKey", value.LevelKey, stringBuilder, coma: true);
					AppendProperty("Mode", value.Mode.ToString(), stringBuilder, coma: true);
					AppendProperty("Score", value.Score.ToString(), stringBuilder, coma: true);
					AppendProperty("Wins", value.Wins.ToString(), stringBuilder, coma: true);
					AppendProperty("Loses", value.Loses.ToString(), stringBuilder, coma: true);
					AppendProperty("GamesCount", value.GamesCount.ToString(), stringBuilder, coma: true);
					AppendProperty("Stars", value.Stars.ToString(), stringBuilder, coma: true);
					AppendProperty("Status", value.Status.ToString(), stringBuilder, coma: false);
					stringBuilder.Append("]}");
					first = false;
				}
			}
			stringBuilder.Append("]}");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Serializes the mode's LevelSL with Obj2JsonStr. It returns an empty string when the mode
		/// is not random, has no grind entry, or has a null LevelSL.
		/// </summary>
		private string GetGrindLevelSLPartString(Profile profile, GameModes mode)
		{
			LevelStatistic stat;
			if (mode.IsRandom() && profile.Grinds.TryGetValue(mode, out stat))
			{
				if (stat.LevelSL != null)
				{
					return SerializeUtility.Obj2JsonStr(stat.LevelSL);
				}
				return string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Writes one leaf node in the form {"name":"Level","data":"5"}, followed by a comma when
		/// coma is true. data is inserted without escaping, so any caller passing free text must
		/// escape it first.
		/// </summary>
		private void AppendProperty(string name, string data, System.Text.StringBuilder sb, bool coma)
		{
			sb.Append("{\"name\":\"");
			sb.Append(name);
			sb.Append("\",\"data\":\"");
			sb.Append(data);
			sb.Append("\"}");
			if (coma)
			{
				sb.Append(",");
			}
		}

		/// <summary>
		/// A null loot becomes a node with a Remove action instead of a children list. Otherwise
		/// the node lists the loot's properties and its cards. Either way, coma adds the separator
		/// for the next sibling.
		/// </summary>
		private void AppendLoot(string name, Loot loot, System.Text.StringBuilder sb, bool coma)
		{
			sb.Append("{\"name\":\"");
			sb.Append(name);
			if (loot == null)
			{
				sb.Append("\",\"action\":\"Remove\"}");
			}
			else
			{
				sb.Append("\",\"children\":[");
				AppendProperty("Description", loot.Description, sb, coma: true);
				AppendProperty("Kind", loot.Kind.ToString(), sb, coma: true);
				AppendProperty("Type", loot.Type.ToString(), sb, coma: true);
				AppendProperty("State", loot.State.ToString(), sb, coma: true);
				AppendCards("Cards", loot.Cards.Values, sb, coma: false);
				sb.Append("]}");
			}
			if (coma)
			{
				sb.Append(",");
			}
		}

		/// <summary>
		/// Writes a Set node listing every card in the order the enumerable yields them. An empty
		/// sequence gives an empty children array.
		/// </summary>
		private void AppendCards(string name, IEnumerable<Card> cards, System.Text.StringBuilder sb, bool coma)
		{
			sb.Append("{\"name\":\"");
			sb.Append(name);
			sb.Append("\",\"action\":\"Set\",\"children\":[");
			bool first = true;
			foreach (Card card in cards)
			{
				if (!first)
				{
					sb.Append(",");
				}
				sb.Append("{\"name\":\"Card\",\"children\":[");
				AppendProperty("Id", card.Id, sb, coma: true);
				AppendProperty("Key", card.Key.ToString(), sb, coma: true);
				AppendProperty("EvolLevel", card.EvolLevel.ToString(), sb, coma: true);
				// The stored entry is named "Power", but its value comes from FuseLevel.
				AppendProperty("Power", card.FuseLevel.ToString(), sb, coma: true);
				AppendProperty("EvolBonus", card.EvolBonus.ToString(), sb, coma: true);
				AppendProperty("Date", card.Date.ToString(), sb, coma: true);
				AppendProperty("Source", card.Source, sb, coma: true);
				AppendProperty("Status", card.Status.ToString(), sb, coma: false);
				sb.Append("]}");
				first = false;
			}
			sb.Append("]}");
			if (coma)
			{
				sb.Append(",");
			}
		}
	}
}
