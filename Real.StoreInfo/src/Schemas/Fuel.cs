/*
 * Holds one fuel entry of a petrol station: name and value as strings, and a raw long timestamp
 * that is 0 when missing.
 */
using Newtonsoft.Json;

namespace Real.StoreInfo.Schemas
{
    public class Fuel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

}
