/*
 * Holds the two salutation strings read from the JSON keys mr and mrs.
 */
using Newtonsoft.Json;

namespace Real.StoreInfo.Schemas
{
    public class Salutations
    {
        [JsonProperty("mr")]
        public string Mr { get; set; }

        [JsonProperty("mrs")]
        public string Mrs { get; set; }
    }
}
