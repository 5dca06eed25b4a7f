/*
 * Maps one offer category from the categories response. Every field is a string, pos and
 * count_offers included.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers.Categories
{
    public class Category
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("titel")]
        public string Title { get; set; }

        [JsonProperty("typ")]
        public string Type { get; set; }

        /// <summary>
        /// The category tree can be rebuilt by matching a category's Parent to another category's
        /// Id.
        /// </summary>
        [JsonProperty("parent")]
        public string Parent { get; set; }

        /// <summary>
        /// Pos is text, so sorting on it directly orders "10" before "2". Parse it first for
        /// numeric order.
        /// </summary>
        [JsonProperty("pos")]
        public string Pos { get; set; }

        [JsonProperty("icon_url")]
        public string IconUrl { get; set; }

        /// <summary>
        /// The offer count is text and may need parsing before any numeric use.
        /// </summary>
        [JsonProperty("count_offers")]
        public string CountOffers { get; set; }

        [JsonProperty("mobile_ad_image")]
        public string MobileAdImage { get; set; }

        [JsonProperty("mobile_ad_url")]
        public string MobileAdUrl { get; set; }
    }
}
