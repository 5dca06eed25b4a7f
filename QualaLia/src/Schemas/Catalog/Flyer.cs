namespace QualaLia.Schemas.Catalog
{
    /// <summary>
    /// Wire shape of a weekly flyer, an entry of the "Handzettel" array. It has exactly the fields
    /// and JSON names of a special catalogue.
    /// </summary>
    public class Flyer : SpecialCatalog
    {
    }
}
