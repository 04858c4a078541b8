/*
 * JSON shape of one purchase: a product id, a payment id and a status string.
 */
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
	public class PurchaseStatus
	{
        [JsonName("productId")]
        public string productId;

        [JsonName("paymentId")]
        public string paymentId;

        [JsonName("status")]
        public string status;
	}
}
