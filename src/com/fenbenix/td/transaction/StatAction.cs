/*
 * Sends a Statistics request with the player's progress level, an event type and a free-form param
 * object. AchieveGainedParam holds a level key, a mode and achievement keys, and has JSON names
 * only.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
    [XmlRoot("action")]
	public class StatAction : ServerAction {
        #region constructors

        public StatAction(string sessionKey, string progressLevel, StatEventTypes eventType, object param) : base(ServerActionTypes.Statistics, sessionKey) {
            this.ProgressLevel = progressLevel;
            this.EventType = eventType;
            this.Param = param;
        }
        #endregion

        #region properties

        [XmlAttribute("playerProgress")]
        [JsonName("playerProgress")]
        public string ProgressLevel { get; set; }

        [JsonName("eventType")]
		[XmlAttribute("eventType")]
		public StatEventTypes EventType { get; set; }

		/// <summary>
		/// Param is typed object, so its serialized shape depends on the instance the caller
		/// passes.
		/// </summary>
		[JsonName("param")]
		[XmlElement("param")]
		public object Param { get; set; }

		#endregion
	}


	public class AchieveGainedParam {
		public AchieveGainedParam() { }
		
		[JsonName("levelKey")]
		public string LevelKey { get; set; }

		[JsonName("mode")]
		public GameModes Mode { get; set; }

		[JsonName("achieves")]
		public string[] AchieveKeys { get; set; }
	}
}
