/*
 * Sends the request ids of a friend invite with a caller-chosen type and an empty session key. In
 * XML each id is an "id" child of "requestIds".
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("action")]
	public class InviteFacebookFriendsAction : ServerAction
	{
		public InviteFacebookFriendsAction()
		{
		}
        public InviteFacebookFriendsAction(ServerActionTypes type, string[] requestIds)
            : base(type, string.Empty)
		{
			this.requestIds = requestIds;
		}

        [JsonName("requestIds")]
        [XmlArray("requestIds")]
        [XmlArrayItem("id")]
        public string[] requestIds { get; set; }
    }
}
