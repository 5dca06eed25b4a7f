using Newtonsoft.Json;

namespace Real.MELBENO.Schemas
{
    /// <summary>
    /// Sign-in with a provider's (Facebook, Apple) access token.
    /// </summary>
    public class RapLoginRequestBody
    {
        /// <summary>
        /// Names the provider, such as Facebook or Apple, that issued AccessToken.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }

    /// <summary>
    /// Tokens of a provider sign-in (Expires is a Unix time), or the error fields.
    /// </summary>
    public class RapLoginResponseBody
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Unix time; stays 0 when the response carries no expires field.
        /// </summary>
        [JsonProperty("expires")]
        public long Expires { get; set; }

        /// <summary>
        /// Code, Message and Description are the error fields; a field the response lacks keeps 0
        /// or null.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Registers with a provider's access token; AcceptedTC is sent exactly as set.
    /// </summary>
    public class RapRegisterRequestBody
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("acceptedTC")]
        public bool AcceptedTC { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
    }

    /// <summary>
    /// Carries only the error fields; nothing else of the response is read.
    /// </summary>
    public class RapRegisterResponseBody
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Has no properties, so it serializes as an empty JSON object.
    /// </summary>
    public class RapMergeRequestBody
    {
    }
}
