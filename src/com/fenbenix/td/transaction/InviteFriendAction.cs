/*
 * Requests invites for external friends by key under the fixed type InviteExternalFriends. The
 * keys go out as a "friends" list with one "key" per entry.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    [XmlRoot("action")]
    public class InviteFriendAction : ServerAction
    {
        public InviteFriendAction()
        { }

        public InviteFriendAction(string sesstionKey, string[] frieandsKey)
            : base(ServerActionTypes.InviteExternalFriends, sesstionKey)
        {
            FrieandsKey = frieandsKey;
        }

        [JsonName("friends")]
        [XmlArray("friends")]
        [XmlArrayItem("key")]
        public string[] FrieandsKey { get; set; }

        /// <summary>
        /// Shows how many keys there are, not the keys themselves.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[InviteFriendAction: Type={0}, FrieandsKey={1}]", Type, FrieandsKey == null ? "null" : FrieandsKey.Length.ToString());
        }
    }
}
