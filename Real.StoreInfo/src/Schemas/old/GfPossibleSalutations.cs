/*
 * Lowercase properties mr and mrs bind to same-named JSON keys without attributes.
 */
namespace Real.StoreInfo.Schemas.old
{
    public class GfPossibleSalutations
    {
        public string mr { get; set; }
        public string mrs { get; set; }
    }
}
