/*
 * Identifies one stage of a level in a given mode, written as levelKey, mode and stageIndex
 * elements. There is only a parameterless constructor, so the type and session key come from
 * setters.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	[XmlRoot("action")]
	public class StageAction : ServerAction {
		#region constructors

		public StageAction() {}
		#endregion

		#region properties

		[XmlElement("levelKey")]
		[JsonName("levelKey")]
		public string LevelKey { get; set; }

		[JsonName("mode")]
		[XmlElement("mode")]
		public GameModes Mode { get; set; }

		[XmlElement("stageIndex")]
		[JsonName("stageIndex")]
		public int StageIndex { get; set; }

		#endregion

		#region methods

		public override string ToString() {
			return string.Format("[StageAction: Type={0} LevelKey={1}, Mode={2}, StageIndex={3}]", Type, LevelKey, Mode, StageIndex);
		}

		#endregion
	}

}
