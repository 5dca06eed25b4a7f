using Newtonsoft.Json;

namespace Real.MELBENO.Schemas
{
    /// <summary>
    /// Status of a request, and the error body the service sends.
    /// </summary>
    public class ErrorSchema
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
