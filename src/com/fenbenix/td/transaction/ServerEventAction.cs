/*
 * Reports a batch of ServerEventStatus entries as "events", always with the UpdateBuffs type and
 * an empty session key. ToString prints the count, or "null".
 */
using JsonFx.Json;

namespace com.fenbenix.td.transaction {
	public class ServerEventAction : ServerAction {
		public ServerEventAction(ServerEventStatus[] events) : base(ServerActionTypes.UpdateBuffs, string.Empty) {
			this.Events = events;
		}

		[JsonName("events")]
		public ServerEventStatus[] Events { get; set; }

		public override string ToString() {
			return string.Format("[ServerEventAction: Type={0}, EventsCount={1}]", Type, Events != null ? Events.Length.ToString() : "null");
		}

	}

}
