/*
 * Records kills and damage against one target, serialized as XML attributes and JSON under target,
 * kills and damage. The kill count is kept in a SecureInt32 behind a plain Int32 property. Clone
 * copies all three values into a new instance.
 */
#region using

using System;
using System.Xml.Serialization;

using JsonFx.Json;

#endregion

namespace com.fenbenix.td.statistics
{
	#region Killing

	public class Killing: ICloneable
	{
		#region Fields

		private SecureInt32 _kills = SecureInt32.Zero;

		#endregion

		[XmlAttribute ("target")]
		[JsonName("target")]
		public String Target { get; set; }

		[JsonName("kills")]
		[XmlAttribute ("kills")]
		public Int32 Kills
		{
			get { return _kills.Value; }
			// Each set replaces the wrapper with a new SecureInt32 built from the value.
			set { _kills = new SecureInt32 (value); }
		} 


		[XmlAttribute ("damage")]
		[JsonName("damage")]
		public Single Damage { get; set; }

	    public object Clone()
	    {
	        Killing killing = new Killing();
	        killing.Target = Target;
	        killing.Kills = Kills;
	        killing.Damage = Damage;
            return killing;
	    }
	}

	#endregion
}
