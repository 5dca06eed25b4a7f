/*
 * Top-level shape of the store catalog JSON, where Newtonsoft.Json fills four lists from
 * German-named keys. A list whose key is absent stays null, which CatalogService checks for flyers
 * and special catalogs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QualaLia.Schemas.Catalog
{
    public class StoreCatalogSchema
    {
        [JsonProperty("Aktion")]
        public IList<Action> Actions { get; set; }
        [JsonProperty("Handzettel")]
        public IList<Flyer> Flyers { get; set; }
        [JsonProperty("Sonderbeilagen")]
        public IList<SpecialCatalog> SpecialCatalogs { get; set; }
        [JsonProperty("Infos")]
        public IList<Info> Infos { get; set; }
    }
}
