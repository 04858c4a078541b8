/*
 * Describes a finished game session for the server, sent with the SessionOver type: level, mode,
 * result, duration, counters, the cards used and the totems and creeps killed. The five counters
 * live in SecureInt32 fields. Their int properties wrap each assigned value in a new SecureInt32
 * and read it back through Value, so serializers handle plain ints.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using com.fenbenix.td.statistics;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class SessionAction : ServerAction {
		#region fields

		private SecureInt32 _wavesCount = SecureInt32.Zero;
		private SecureInt32 _life = SecureInt32.Zero;
		private SecureInt32 _prime = SecureInt32.Zero;
		private SecureInt32 _sellPool = SecureInt32.Zero;
		private SecureInt32 _provocations = SecureInt32.Zero;

		#endregion

		#region constructors

		public SessionAction() {}

		/// <summary>
		/// The constructor sets only the session key, level and mode; result, duration, counters
		/// and lists are filled in afterwards.
		/// </summary>
		public SessionAction(string sessionKey, string levelKey, GameModes mode) : base(ServerActionTypes.SessionOver, sessionKey) {
			this.LevelKey = levelKey;
			this.Mode = mode;
		}

		#endregion

		#region properties

		[XmlElement("levelKey")]
		[JsonName("levelKey")]
		public string LevelKey { get; set; }

		[XmlElement("mode")]
		[JsonName("mode")]
		public GameModes Mode { get; set; }

		[JsonName("result")]
		[XmlElement("result")]
		public GameStates Result { get; set; }

		[JsonName("duration")]
		[XmlElement("duration")]
		public float Duration { get; set; }

		[XmlElement("wavesCount")]
		[JsonName("wavesCount")]
		public int WavesCount { get { return this._wavesCount.Value; } set { this._wavesCount = new SecureInt32(value); } }

		[XmlElement("life")]
		[JsonName("life")]
		public int Life { get { return this._life.Value; } set { this._life = new SecureInt32(value); } }

		[XmlElement("prime")]
		[JsonName("prime")]
		public int Prime { get { return this._prime.Value; } set { this._prime = new SecureInt32(value); } }
		
		[XmlElement("sellPool")]
		[JsonName("sellPool")]
		public int SellPool { get { return this._sellPool.Value; } set { this._sellPool = new SecureInt32(value); } }

		[JsonName("provocations")]
		[XmlElement("provocations")]
		public int Provocations { get { return this._provocations.Value; } set { this._provocations = new SecureInt32(value); } }

		[JsonName("towers")]
		[XmlArray("towers")]
		[XmlArrayItem("usage")]
		public TowerCardUsage[] Towers { get; set; }

		/// <summary>
		/// Appends a comma after every tower card key, so keys a and b give "a,b,", and a null
		/// Towers array gives an empty string.
		/// </summary>
		public string TowersStringList {
			get {
				string res = string.Empty;
				if(Towers != null) {
					foreach(var t in Towers) {
						res = res + t.CardKey + ","; 
					}
				}   return res;
			}
		}


		/// <summary>
		/// Built the same way from the Magic card keys.
		/// </summary>
		public string MagicStringList {
			get {
				string res = string.Empty;
				if(Magic != null) {
					foreach(var t in Magic) {
						res = res + t.CardKey + ",";
					}
				} 
				return res;
			}
		}
		[XmlArray("magic")]
		[XmlArrayItem("usage")]
		[JsonName("magic")]
		public MagicCardUsage[] Magic { get; set; }

		/// <summary>
		/// Totems and Creeps both hold Killing entries, each written as a "kill" item under its own
		/// array name.
		/// </summary>
		[XmlArrayItem("kill")]
		[JsonName("totemsKilled")]
		[XmlArray("totemsKilled")]
		public Killing[] Totems { get; set; }

		[XmlArray("creepsKilled")]
		[JsonName("creepsKilled")]
		[XmlArrayItem("kill")]
		public Killing[] Creeps { get; set; }

		#endregion

		#region methods

		public override string ToString() {
			return string.Format("[SessionAction: Type={0} LevelKey={1}, Mode={2}, Result={3}]", Type, LevelKey, Mode, Result);
		}

		#endregion
	}

}
