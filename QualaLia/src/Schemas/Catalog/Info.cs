/*
 * Maps the week, year and generation time fields of a catalog response.
 */
using System;
using Newtonsoft.Json;

namespace QualaLia.Schemas.Catalog
{
    public class Info
    {
        [JsonProperty("week")]
        public int Week { get; set; }

        [JsonProperty("year")]
        public int Year { get; set; }

        /// <summary>
        /// The JSON key contains a space, so this attribute is the only way to bind it.
        /// </summary>
        [JsonProperty("generation time")]
        public DateTime GenerationTime { get; set; }
    }
}
