using Newtonsoft.Json;

namespace Real.MELBENO.Schemas
{
    /// <summary>
    /// One JSON Patch operation (RFC 6902): op, path and value.
    /// </summary>
    public class PatchSchema
    {
        [JsonProperty("op")]
        public string Operation { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
