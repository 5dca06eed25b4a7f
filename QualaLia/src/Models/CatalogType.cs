/*
 * Tells a StoreCatalog from a SpecialCatalog in CatalogModel.Kind.
 */
namespace QualaLia.Models
{
    public enum CatalogType
    {
        StoreCatalog,
        SpecialCatalog
    }
}
