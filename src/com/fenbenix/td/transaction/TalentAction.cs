/*
 * A server request that names a talent by its param string and carries an unlocked flag, both as
 * attributes. The caller chooses the action type.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class TalentAction : ServerAction {

		public TalentAction() {}

		public TalentAction(ServerActionTypes type, string sessionKey, string param, bool unlocked) : base(type, sessionKey) {
			this.Param = param;
			this.Unlocked = unlocked;
		}

		/// <summary>
		/// The short form sends an empty session key.
		/// </summary>
		public TalentAction(ServerActionTypes type, string param, bool unlocked) : this(type, string.Empty, param, unlocked) {
		}

		[XmlAttribute("param")]
		[JsonName("param")]
		public string Param { get; set; }

		[XmlAttribute("unlocked")]
		[JsonName("unlocked")]
		public bool Unlocked { get; set; }

		public override string ToString() {
			return string.Format("[TalentAction: Type={0}, Param={1}, Unlocked={2}]", Type, Param, Unlocked);
		}
	}

}
