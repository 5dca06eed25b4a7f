/*
 * Maps one concessionaire JSON entry onto Newtonsoft-bound properties: a title, an image string
 * and a nested type object.
 */
using Newtonsoft.Json;
using System;

namespace Real.StoreInfo.Schemas
{
    public class Concessionaire
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("type")]
        public ServiceType Type { get; set; }
    }
}
