using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Real.MELBENO.Schemas.Generated
{
    /// <summary>
    /// An address of users/me/addresses; other fields are kept in AdditionalProperties.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Address
    {
        /// <summary>
        /// Properties left null are left out of the written JSON, per the class's null handling.
        /// </summary>
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        [JsonProperty("streetName")]
        public string StreetName { get; set; }

        [JsonProperty("streetNumber")]
        public string StreetNumber { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("town")]
        public string Town { get; set; }

        /// <summary>
        /// Fields with no property here are kept on read and written back out, so an address read
        /// and sent back keeps fields this class does not name.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> AdditionalProperties { get; set; } = new Dictionary<string, JToken>();
    }
}
