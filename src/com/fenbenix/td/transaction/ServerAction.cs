/*
 * The base request sent to the server. Every action carries a ServerActionTypes value as "type"
 * and a session key as "session" in both XML and JSON. Derived actions add their own fields.
 */
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[System.Xml.Serialization.XmlRoot("action")]
	public class ServerAction {
		#region Constructors

		public ServerAction() {}

		/// <summary>
		/// Type-only requests get an empty session key rather than null.
		/// </summary>
		public ServerAction(ServerActionTypes type) {
			this.Type = type;
			this.SessionKey = string.Empty;
		}

		public ServerAction(ServerActionTypes type, string sessionKey) {
			this.Type = type;
			this.SessionKey = sessionKey;
		}

		#endregion

		#region Properties

		[System.Xml.Serialization.XmlAttribute("type")]
		[JsonName("type")]
		public ServerActionTypes Type { get; set; }

		[System.Xml.Serialization.XmlAttribute("session")]
		[JsonName("session")]
		public string SessionKey { get; set; }

		#endregion

		#region Methods

		public override string ToString() {
			return string.Format("[ServerAction: Type={0}]", Type);
		}

		#endregion
	}

}
