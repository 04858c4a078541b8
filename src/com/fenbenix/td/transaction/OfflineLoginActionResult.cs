/*
 * A result whose "ret" holds a LoginReturn.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("result")]
    public class OfflineLoginActionResult : ServerActionResult
	{
        [JsonName("ret")]
		[XmlElement("ret")]
		public LoginReturn Return { get; set; }

		/// <summary>
		/// A null Return prints as empty text, because string.Format writes null as nothing.
		/// </summary>
		public override string ToString()
		{
            return string.Format("[OfflineLoginActionResult: Return={0}]", Return);
		}
	}
}
