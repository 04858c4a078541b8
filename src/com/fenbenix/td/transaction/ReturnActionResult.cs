/*
 * A result whose "ret" is a single string, written as an XML element or a JSON field.
 */
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("result")]
	public class ReturnActionResult : ServerActionResult
	{
		[XmlElement("ret")]
		[JsonName("ret")]
		public string Return { get; set; }

		public override string ToString()
		{
			return string.Format("[ReturnActionResult: Return={0}]", Return);
		}
	}
}
