/*
 * Describes a store's petrol station: id and address strings plus its Fuel entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Real.StoreInfo.Schemas
{
    public class Petrolstation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        /// <summary>
        /// Named Fuels in C# but bound to the singular JSON key fuel; null if that key is absent.
        /// </summary>
        [JsonProperty("fuel")]
        public List<Fuel> Fuels { get; set; }
    }
}
