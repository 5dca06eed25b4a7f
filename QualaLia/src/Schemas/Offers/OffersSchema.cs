/*
 * Top-level envelope returned by GetByPage and GetByCategory. It holds the status text, an integer
 * timestamp and the offer list under result.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers
{
    public class OffersSchema
    {
        [JsonProperty("stat")]
        public string Stat { get; set; }

        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("result")]
        public OffersResult Result { get; set; }

    }
}
