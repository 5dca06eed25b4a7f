/*
 * Top-level envelope of the GetOfferCategories response: status text, integer timestamp, and the
 * categories under result.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers.Categories
{
    public class CategorySchema
    {
        [JsonProperty("stat")]
        public string Stat { get; set; }

        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("result")]
        public CategoriesResult Result { get; set; }
    }
}
