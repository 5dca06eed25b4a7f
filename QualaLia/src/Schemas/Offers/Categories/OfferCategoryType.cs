/*
 * Lists the two offer category kinds, Food and NonFood.
 */
namespace QualaLia.Schemas.Offers.Categories
{
    public enum OfferCategoryType 
    {
        Food,
        NonFood
    }
}
