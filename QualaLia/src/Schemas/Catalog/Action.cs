/*
 * Represents one entry of the store catalog's action list, with Newtonsoft.Json mapping the
 * lower-case JSON keys onto these properties and every value, landscape and portrait included,
 * kept as text.
 */
using System;

namespace QualaLia.Schemas.Catalog
{
    public class Action
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty("group")]
        public string Group { get; set; }

        [Newtonsoft.Json.JsonProperty("bkz")]
        public string Bkz { get; set; }

        [Newtonsoft.Json.JsonProperty("landscape")]
        public string Landscape { get; set; }

        [Newtonsoft.Json.JsonProperty("portrait")]
        public string Portrait { get; set; }

        [Newtonsoft.Json.JsonProperty("url")]
        public string Url { get; set; }
    }
}
