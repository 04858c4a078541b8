/*
 * Answers a get-profile request with a ReturnActionResult whose ModelDiff tree describes the
 * player profile. The saved profile is loaded from ProfileStorage unless a reset sync hash is
 * stored or the mock server is set to ignore saved profiles. If the profile is reset or none was
 * loaded, a default profile is parsed from a text asset instead. On a reset, the stored sync hash,
 * Facebook id and profile id are copied into the new tree and then cleared from storage. Last, the
 * Name property is filled from an external source if it is empty.
 */
using System.IO.Compression;
using System.Text;
using com.fenbenix.objectmodel;
using com.fenbenix.td.social;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
using com.fenbenix.td.utils.xml;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public class GetProfileActionProcessor : IActionProcessor
    {
        public const string DEFAULT_PROFILE_FILE = "TextResources/Profiles/default_profile";

        public object Process(ServerAction action)
        {
            var result = new ReturnActionResult { Type = ServerActionTypes.GetProfile };

            // A non-null reset sync hash skips the saved profile, so the default profile is built
            // and these three saved values are written into it below.
            string prevSyncHash = ProfileStorage.Instance.GetResetSyncHash();
            string prevFacebookId = ProfileStorage.Instance.GetFacebookId();
            string prevProfileId = ProfileStorage.Instance.GetProfileId();

            bool newProfile = true;
            if (prevSyncHash == null && !MockServer.Instance.ignoreSavedProfileOnStart)
            {
                DifferenceTreeNode diffTree = null;
                try
                {
                    // TryLoad returning false sets newProfile to true, so the default profile is
                    // used instead.
                    newProfile = !ProfileStorage.Instance.TryLoad(out diffTree);
                }
                catch (System.Exception e)
                {
                    // newProfile is set to false so no default replaces the broken save; the reply
                    // carries error 1488 and no ModelDiff.
                    ProfileStorage.Instance.TrySetLastBackUp();

                    newProfile = false;
                    diffTree = null;
                    result.Error = new ServerError { Id = 1488, Message = e.Message };
                }

                if (diffTree != null)
                {
                    result.ModelDiff = diffTree;
                }
            }

            if (newProfile)
            {
                try
                {
                    // A default profile assigned on the mock server takes precedence over the
                    // bundled resource.
                    TextAsset defaultProfileText = MockServer.Instance.defaultProfile != null ?
                        MockServer.Instance.defaultProfile :
                        (TextAsset)Resources.Load(DEFAULT_PROFILE_FILE);

                    var text = defaultProfileText.text;
                    // Text that is not JSON is treated as compressed bytes, decompressed and
                    // decoded as UTF-8.
                    if (!NetUtility.IsJson(text))
                    {
                        var zippedText = NetUtility.Zip(defaultProfileText.bytes, CompressionMode.Decompress);
                        text = Encoding.UTF8.GetString(zippedText);
                    }

                    com.fenbenix.td.utils.Logger.LogInfo(text);

                    result.ModelDiff = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>(text);
                }
                catch (System.Exception e)
                {
                    Debug.LogError(e);

                    result.Error = new ServerError { Id = 102, Message = e.Message };
                    result.ModelDiff = null;
                }

                // This branch only runs on the reset path, because a non-null prevSyncHash skipped
                // the load. Each stored value overwrites the default's value, and is then cleared
                // so the next request loads the saved profile normally.
                if (result.ModelDiff != null && prevSyncHash != null)
                {
                    UpdateProfileProperty(result.ModelDiff, "SyncHash", prevSyncHash, false);
                    ProfileStorage.Instance.SetResetSyncHash(null);

                    UpdateProfileProperty(result.ModelDiff, "FacebookId", prevFacebookId, false);
                    ProfileStorage.Instance.SetFacebookId(null);

                    UpdateProfileProperty(result.ModelDiff, "Id", prevProfileId, false);
                    ProfileStorage.Instance.SetProfileId(null);
                }
            }

            if (result.ModelDiff != null)
            {
                // onlyIfEmpty is true here, so a name already present in the profile is kept.
                UpdateProfileProperty(result.ModelDiff, "Name", GetExternalName(), true);
            }

            return result;
        }

        /// <summary>
        /// Finds the named child node and appends a new one if it is absent. With onlyIfEmpty true,
        /// existing Data "Bob" stays unchanged, while empty Data is replaced.
        /// </summary>
        private void UpdateProfileProperty(DifferenceTreeNode diff, string propertyName, string data, bool onlyIfEmpty)
        {
            var prop = diff[propertyName];
            if (prop == null)
            {
                prop = new DifferenceTreeNode { Name = propertyName };
                diff.Children.Add(prop);
            }

            if (!onlyIfEmpty || string.IsNullOrEmpty(prop.Data))
            {
                prop.Data = data;
            }
        }

        /// <summary>
        /// Uses the Facebook user name when logged in through Facebook, then the social platform
        /// name, then the localized default player name.
        /// </summary>
        private string GetExternalName()
        {
            if (ProfileManager.LoginType == LoginTypes.Facebook && FacebookManager.ForceInstance != null && !string.IsNullOrEmpty(FacebookManager.Instance.UserName))
            {
                return FacebookManager.Instance.UserName;
            }

            string name = !SocialPlatformsController.Exists ? string.Empty : SocialPlatformsController.Instance.GetSocialName();

            return !string.IsNullOrEmpty(name) ? name : Localization.instance.Get("#DEFAULT_PLAYER_NAME");
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new System.NotImplementedException();
        }
    }
}
