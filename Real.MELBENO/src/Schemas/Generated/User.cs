using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Real.MELBENO.Schemas.Generated
{
    /// <summary>
    /// The user of users/me. Fields without a property are kept in AdditionalProperties, so a
    /// user read and written back loses nothing.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class User
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }

        /// <summary>
        /// Written as the enum member's name, not its number.
        /// </summary>
        [JsonProperty("gender")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserGender? Gender { get; set; }

        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }

        [JsonProperty("paybackNumber")]
        public string PaybackNumber { get; set; }

        /// <summary>
        /// Starts non-null, so a user read from JSON without sitePermissions still has a
        /// SitePermissions, with every flag false.
        /// </summary>
        [JsonProperty("sitePermissions")]
        public SitePermissions SitePermissions { get; set; } = new SitePermissions();

        /// <summary>
        /// Holds every field without a property; these are written back out, which is what makes
        /// the round trip keep them.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; set; } = new Dictionary<string, JToken>();
    }

    /// <summary>
    /// A flag absent from the JSON reads as false.
    /// </summary>
    public class SitePermissions
    {
        [JsonProperty("payback")]
        public bool Payback { get; set; }

        [JsonProperty("digitaleTreue")]
        public bool DigitaleTreue { get; set; }

        [JsonProperty("ebon")]
        public bool Ebon { get; set; }

        [JsonProperty("family")]
        public bool Family { get; set; }
    }
}
