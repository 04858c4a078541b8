/*
 * Asks the server to validate a purchase, sending the product id, the receipt under "param" and a
 * version under "v".
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class ValidatePurchase : ServerAction {
		#region constructors

		public ValidatePurchase() {}

		/// <summary>
		/// The receipt goes into param. The version is left unset, and the action type keeps its
		/// default because the parameterless base constructor runs.
		/// </summary>
		public ValidatePurchase(string _productID, string _reciept) {
			param = _reciept;
			productID = _productID;
		}

		#endregion

		#region properties

		[XmlAttribute("productID")]
		[JsonName("productID")]
		public string productID { get; set; }

		[JsonName("param")]
		[XmlAttribute("param")]
		public string param { get; set; }

		[XmlAttribute("v")]
		[JsonName("v")]
		public string version { get; set; }

		public override string ToString() {
			return string.Format("[ValidatePurchase: productID={0}, param={1}, version={2}]", productID, param, version);
		}

		#endregion
	}
}
