/*
 * JSON shape of one server event: id, name, enabled flag, end time, currency, progress bounds,
 * price and item.
 */
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	public class ServerEventStatus
	{
		[JsonName("id")]
		public int id;

		[JsonName("name")]
		public string name;

		[JsonName("enabled")]
		public bool enabled;

		[JsonName("endTime")]
		public long endTime;

		[JsonName("currency")]
		public Currency currency;

		[JsonName("minProgress")]
		public string minProgress;

		[JsonName("maxProgress")]
		public string maxProgress;

		/// <summary>
		/// The initial values -1 and Cards.None remain when the JSON leaves these fields out.
		/// </summary>
		[JsonName("price")]
		public int price = -1;

		[JsonName("item")]
		public Cards item = Cards.None;
	}
}
