/*
 * A server request that carries one string parameter beside its action type, written as the
 * "param" attribute in XML and JSON.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class ParamAction : ServerAction {
		#region constructors

		/// <summary>
		/// A parameterless constructor, which XmlSerializer needs in order to create instances.
		/// </summary>
		public ParamAction() {}

		public ParamAction(ServerActionTypes type, string sessionKey, string param) : base(type, sessionKey) {
			this.Param = param;
		}

		/// <summary>
		/// The short form sends an empty session key.
		/// </summary>
		public ParamAction(ServerActionTypes type, string param) : this(type, string.Empty, param) {
		}

		#endregion

		#region properties

		[XmlAttribute("param")]
		[JsonName("param")]
		public string Param { get; set; }

		#endregion

		#region methods

		public override string ToString() {
			return string.Format("[ParamAction: Type={0}, Param={1}]", this.Type, this.Param);
		}

		#endregion
	}

}
