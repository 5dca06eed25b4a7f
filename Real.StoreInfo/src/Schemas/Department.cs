/*
 * Holds one department entry from the store JSON: top-level image, headline and description, all
 * kept as plain strings.
 */
using Newtonsoft.Json;

namespace Real.StoreInfo.Schemas
{
    public class Department
    {
        [JsonProperty("imageTopLevel")]
        public string ImageTopLevel { get; set; }

        [JsonProperty("headline")]
        public string Headline { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
