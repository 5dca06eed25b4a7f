namespace VelvaRia.BarcodeSearch.Models
{
    /// <summary>
    /// A product of the public GTIN database.
    /// </summary>
    public class GTINResultJSON
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
        public string Origin { get; set; }
    }
}
