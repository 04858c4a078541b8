/*
 * One leaderboard row read from JSON: player id, names, avatar URLs, position and score. The Get
 * methods choose between the Facebook and plain values on each call, and IsFriend checks the
 * current profile's friend list.
 */
using System;
using com.fenbenix.td.model;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class PlayerScorePosition
    {
        public PlayerScorePosition()
        {}

        /// <summary>
        /// Copies the identity fields only, so position and score stay 0.
        /// </summary>
        public PlayerScorePosition(Player player)
        {
            id = player.Id;
            name = player.Name;
            avatarURL = player.AvatarURL;
            fbname = player.FacebookName;
            fbavatarURL = player.FacebookAvatarURL;
        }

        [JsonName("id")]
        public string id;

        [JsonName("name")]
        public string name;

        [JsonName("fbname")]
        public string fbname;

        [JsonName("avatarURL")]
        public string avatarURL;

        [JsonName("fbavatarURL")]
        public string fbavatarURL;

        [JsonName("position")]
        public int position;

        [JsonName("score")]
        public int score;

        public bool IsFriend
        {
            get
            {
                // False when no ProfileManager exists. Otherwise the id is looked up among the
                // profile's Friends keys.
                return ProfileManager.Instance != null &&
                             ProfileManager.Instance.Profile.Friends.ContainsKey(id);
            }
        }

        /// <summary>
        /// Returns fbname only when Facebook is logged in, fbname is non-empty and forceGC is
        /// false. Otherwise it returns name.
        /// </summary>
        public string GetName(bool forceGC = false)
        {
            return !FacebookManager.Instance.IsFBLoggedIn ||
                String.IsNullOrEmpty(fbname) || forceGC ? name : fbname;
        }

        public string GetAvatarURL(bool forceGC = false)
        {
            return !FacebookManager.Instance.IsFBLoggedIn ||
                String.IsNullOrEmpty(fbavatarURL) || forceGC ? avatarURL : fbavatarURL;
        }

        public string GetAvatarId(bool forceGC = false)
        {
            // The test uses fbname, not fbavatarURL. With id "42", a Facebook login and fbname
            // "Ann", the result is "42_fb".
            return !FacebookManager.Instance.IsFBLoggedIn ||
                String.IsNullOrEmpty(fbname) || forceGC ? id : id + "_fb";
        }
    }
}
