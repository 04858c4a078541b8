/*
 * A JSON-only result listing server events and purchase statuses.
 */
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class PingActionResult : ServerActionResult
	{
        [JsonName("events")]
        public ServerEventStatus[] events;
        
        [JsonName("purchases")]
        public PurchaseStatus[] purchases;
	}
}
