/*
 * Declares a Refit client for the offer endpoints: a paged offer list, the offers of one category,
 * and the category list of one kind. Refit fills each {name} placeholder in the route with the
 * argument whose AliasAs matches it. Each call returns an ApiResponse, which carries the status
 * code and does not throw on an error status.
 */
using System.Threading.Tasks;
using QualaLia.Schemas.Offers;
using Refit;
using QualaLia.Schemas.Offers.Categories;

namespace QualaLia.Interfaces
{
    public interface IOffersService
    {
        /// <summary>
        /// filters is sent as one query value, so the JSON text from OfferFilter.ToString goes
        /// there whole and URL-encoded.
        /// </summary>
        [Get("/v4/lanvadex.json?bkz={bkz}&mode=full&filters={filters}")]
        Task<ApiResponse<OffersSchema>> GetByPage([AliasAs("bkz")] string bkz, [AliasAs("filters")] string filters);

        [Get("/v4/lanvadex/kategorien/{categoryId}/angebote.json?mode=full&v={region_vr}&bkz={bkz}")]
        Task<ApiResponse<OffersSchema>> GetByCategory([AliasAs("categoryId")] string categoryId,
            [AliasAs("region_vr")] string regionVr, [AliasAs("bkz")] string bkz);

        [Get("/v4/lanvadex/typen/{kind}/kategorien.json?mode=full&bkz={bkz}")]
        Task<ApiResponse<CategorySchema>> GetOfferCategories([AliasAs("kind")] string kind, [AliasAs("bkz")] string bkz);
    }
}
