/*
 * Holds the category list found under the kategorien key. It is null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QualaLia.Schemas.Offers.Categories
{
    public class CategoriesResult
    {
        [JsonProperty("kategorien")]
        public IList<Category> Kategorien { get; set; }
    }
}
