/*
 * Base of every server result: the action type, an error and a model diff tree, read from XML with
 * a "result" root or from JSON. ServerError holds an error id, a message and a context.
 */
using System.Xml.Serialization;
using com.fenbenix.objectmodel;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	[XmlRoot("result")]
	public class ServerActionResult
	{
		[JsonName("type")]
		[XmlAttribute("type")]
		public ServerActionTypes Type { get; set; }

		[XmlElement("error")]
		[JsonName("error")]
		public ServerError Error { get; set; }

		[JsonName("diff")]
		[XmlElement("diff")]
		public DifferenceTreeNode ModelDiff { get; set; }
	}

	public class ServerError
	{
		[JsonName("id")]
		[XmlAttribute("id")]
		public int Id { get; set; }

		/// <summary>
		/// The message is the element's text in XML but a "msg" field in JSON.
		/// </summary>
		[XmlText]
		[JsonName("msg")]
		public string Message { get; set; }

        [JsonName("context")]
        [XmlAttribute("context")]
        public string Context { get; set; }

    }
}
