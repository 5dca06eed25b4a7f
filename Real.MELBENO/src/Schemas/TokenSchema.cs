using Newtonsoft.Json;

namespace Real.MELBENO.Schemas
{
    /// <summary>
    /// Answer of the OAuth2 token endpoint; Expires_in is the lifetime in seconds.
    /// </summary>
    public class TokenSchema
    {
        [JsonProperty("access_token")]
        public string Access_token { get; set; }

        [JsonProperty("refresh_token")]
        public string Refresh_token { get; set; }

        [JsonProperty("expires_in")]
        public long Expires_in { get; set; }
    }
}
