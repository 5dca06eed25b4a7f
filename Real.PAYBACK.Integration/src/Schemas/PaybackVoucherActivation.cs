/*
 * Serialises a voucher activation event as a JSON "type" name plus a "data" object that holds the
 * point count.
 */
using Newtonsoft.Json;

namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackVoucherActivation
    {
        [JsonProperty("type")]
        public string EventName { get; set; }

        [JsonProperty("data")]
        public VoucherData VoucherData { get; set; }
    }

    public class VoucherData
    {
        [JsonProperty("points")]
        public int Points { get; set; }
    }
}
