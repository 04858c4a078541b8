/*
 * Describes the login reply: session, sync flag, level, experience, progress level and a list of
 * profiles. Each profile is a ProfileDescription with a type, id, experience and progress level.
 * Both types override ToString for logging.
 */
using System.Linq;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	public class LoginReturn
	{
		[JsonName("session")]
		[XmlAttribute("session")]
		public string Session { get; set; }

		[XmlAttribute("unsync")]
		[JsonName("unsync")]
		public bool Unsync { get; set; }

		[JsonName("level")]
		[XmlAttribute("level")]
		public int Level { get; set; }

		[JsonName("exp")]
		[XmlAttribute("exp")]
		public int Exp { get; set; }

		[XmlAttribute("progressLevel")]
		[JsonName("progressLevel")]
		public string ProgressLevel { get; set; }

		/// <summary>
		/// In XML the profiles sit inside a "profiles" element, one "item" child each.
		/// </summary>
		[JsonName("profiles")]
		[XmlArray("profiles")]
		[XmlArrayItem("item")]
		public ProfileDescription[] Profiles { get; set; }

		/// <summary>
		/// Profiles render as "[a,b]" from each entry's ToString, as "[]" when empty and as "null"
		/// when unset.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[LoginReturn: Session={0}, Unsync={1}, Level={2}, Exp={3}, ProgressLevel={4}, Profiles={5}]",
				Session, Unsync, Level, Exp, ProgressLevel,
				Profiles == null ? "null" : "[" + string.Join(",", Profiles.Select(p => p.ToString()).ToArray()) + "]");
		}
	}

	public class ProfileDescription
	{
		[JsonName("type")]
		[XmlAttribute("type")]
		public string Type { get; set; }

		[XmlAttribute("id")]
		[JsonName("id")]
		public string Id { get; set; }

		[JsonName("exp")]
		[XmlAttribute("exp")]
		public int Exp { get; set; }

		[XmlAttribute("progressLevel")]
		[JsonName("progressLevel")]
		public string ProgressLevel { get; set; }

		public override string ToString()
		{
			return string.Format("[ProfileDescription: Type={0}, Id={1}, Exp={2}, ProgressLevel={3}]",
				Type, Id, Exp, ProgressLevel);
		}
	}
}
