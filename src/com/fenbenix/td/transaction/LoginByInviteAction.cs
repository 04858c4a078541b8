/*
 * Logs in through a Facebook invite. The type is always FacebookLoginByInvite with an empty
 * session key, and the request carries socialId and requestIds.
 */
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	public class LoginByInviteAction : ServerAction {
		
		public LoginByInviteAction(string socialId, string requestIds) : base(ServerActionTypes.FacebookLoginByInvite) {
			this.SocialId = socialId;
			this.RequestIds = requestIds;
		}

		[System.Xml.Serialization.XmlAttribute("socialId")]
		[JsonName("socialId")]
		public string SocialId { get; set; }

		[JsonName("requestIds")]
		[System.Xml.Serialization.XmlAttribute("requestIds")]
		public string RequestIds { get; set; }
	}

}
