/*
 * Builds the filters query value for GetByPage. For example, new OfferFilter(2).ToString() gives
 * {"filters":{"seite":2}}, using the JsonProperty names and no indentation.
 */
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers
{
    public class OfferFilter
    {
        [JsonProperty("filters")]
        public Filters Filters { get; set; }

        public OfferFilter(int page)
        {
            Filters = new Filters
            {
                Seite = page
            };
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
