/*
 * Maps the teaser JSON returned by IMarketing.GetTeaser, using Newtonsoft JsonProperty names. A
 * location holds a list of media, and each medium has a template, an active window and per-device
 * teaser lists. Each teaser carries an image, an action URL and a tracking key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Real.PAYBACK.Integration.Schemas
{
    public class PaybackTeaserData
    {
        [JsonProperty("locationId")]
        public int LocationId { get; set; }

        [JsonProperty("locationName")]
        public string? LocationName { get; set; }

        [JsonProperty("groupName")]
        public string? GroupName { get; set; }

        [JsonProperty("media")]
        public IList<Medium>? Media { get; set; }

        [JsonProperty("generated")]
        public DateTime Generated { get; set; }

        /// <summary>
        /// One teaser item; its snake_case JSON keys map onto PascalCase properties.
        /// </summary>
        public class PaybackTeaser
        {
            [JsonProperty("teaser_image")]
            public string? TeaserImage { get; set; }

            [JsonProperty("action_url")]
            public string? ActionUrl { get; set; }

            [JsonProperty("tracking_key")]
            public string? TrackingKey { get; set; }
        }

        /// <summary>
        /// Groups teaser lists by device class; unlike the other fields, these JSON keys are
        /// capitalised.
        /// </summary>
        public class Devices
        {
            [JsonProperty("Desktop")]
            public IList<PaybackTeaser>? Desktop { get; set; }

            [JsonProperty("Tablet")]
            public IList<PaybackTeaser>? Tablet { get; set; }

            [JsonProperty("Mobile")]
            public IList<PaybackTeaser>? Mobile { get; set; }

        }

        public class Medium
        {
            [JsonProperty("mediaId")]
            public int MediaId { get; set; }

            [JsonProperty("regionId")]
            public string? RegionId { get; set; }

            [JsonProperty("template")]
            public string? Template { get; set; }

            /// <summary>
            /// ActiveFrom and ActiveTo bound when the medium applies; this class only holds them
            /// and filters nothing.
            /// </summary>
            [JsonProperty("activeFrom")]
            public DateTime ActiveFrom { get; set; }

            [JsonProperty("activeTo")]
            public DateTime ActiveTo { get; set; }

            [JsonProperty("devices")]
            public Devices? Devices { get; set; }
        }
    }
}
