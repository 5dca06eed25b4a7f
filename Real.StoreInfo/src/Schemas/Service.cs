/*
 * Describes one store service; both image fields deserialize into Uri objects, while name, desktop
 * text and the nested ServiceType stay as given.
 */
using Newtonsoft.Json;
using System;

namespace Real.StoreInfo.Schemas
{
    public class Service
    {
        [JsonProperty("image")]
        public Uri Image { get; set; }

        [JsonProperty("serviceImage")]
        public Uri ServiceImage { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("serviceTextDesktop")]
        public string ServiceTextDesktop { get; set; }

        [JsonProperty("type")]
        public ServiceType Type { get; set; }
    }
}
