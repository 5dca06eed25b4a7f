using System.Collections.Generic;
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers
{
    /// <summary>
    /// Holds the offers under the angebote key of an offer response. It is null if that key is
    /// absent.
    /// </summary>
    public class OffersResult
    {
        [JsonProperty("angebote")]
        public List<Angebote> Angebote { get; set; }
    }
}
