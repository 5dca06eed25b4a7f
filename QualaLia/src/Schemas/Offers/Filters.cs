/*
 * The inner object of OfferFilter, holding the requested page under the seite key.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers
{
    public class Filters
    {
        [JsonProperty("seite")]
        public int Seite { get; set; }
    }
}
