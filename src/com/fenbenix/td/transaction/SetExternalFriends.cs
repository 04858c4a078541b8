/*
 * Sends the player's external friend list to the server, together with Facebook token, Facebook id
 * and request type fields.
 */
using System.Xml.Serialization;
using com.fenbenix.td.gamecenter;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class SetExternalFriends : ServerAction {
		#region constructors

		public SetExternalFriends() {}

		/// <summary>
		/// A null array becomes an empty one, so ToString reports zero friends. The action type
		/// stays at its default because the parameterless base constructor runs.
		/// </summary>
		public SetExternalFriends(GCServerPlayer[] _friends) {
			this.friends = _friends == null ? new GCServerPlayer[0] : _friends;
		}

		#endregion

		#region properties

		[XmlAttribute("friends")]
		[JsonName("friends")]
		public GCServerPlayer[] friends { get; set; }

		[JsonName("fb_token")]
		[XmlAttribute("fb_token")]
		public string fbToken;

		[JsonName("fb_id")]
		[XmlAttribute("fb_id")]
		public string fbId;

		[JsonName("request_type")]
		[XmlAttribute("request_type")]
		public int requestType;

		#endregion

		#region methods

		public override string ToString() {
			return string.Format("[SetExternalFriends: fbToken={0}, fbId={1}, requestType={2}, friendsCount={3}]", this.fbToken, this.fbId, requestType, this.friends != null ? this.friends.Length.ToString() : "null");
		}

		#endregion
	}

}
