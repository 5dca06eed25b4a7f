using System.Collections.Generic;

namespace VelvaRia.BarcodeSearch.Models
{
    /// <summary>
    /// Answer of the retailer's product search.
    /// </summary>
    public class AaaSResultJSON
    {
        public List<AaaSProductJSON> Products { get; set; }
    }

    public class AaaSProductJSON
    {
        public string Titel { get; set; }
        public string Preis { get; set; }
    }
}
