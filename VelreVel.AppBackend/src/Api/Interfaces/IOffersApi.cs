namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Threading.Tasks;
    using QualaLia.Schemas.Offers;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for a store's offers and offer categories.
    /// </summary>
    public interface IOffersApi
    {
        /// <summary>
        /// The page number and the values of bkz and langCode go into the query string exactly as
        /// passed.
        /// </summary>
        [Get("/offers?bkz={bkz}&page={page}&langCode={langCode}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<OffersSchema>> GetOffers([Authorize] string authToken, string bkz, int page, string langCode);

        /// <param name="type">"food" or "nonfood".</param>
        [Get("/offers/categories/{type}?bkz={bkz}&langCode={langCode}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<CategorySchemaModel>> GetCategories([Authorize] string authToken, string type, string bkz, string langCode);

        /// <summary>
        /// Reads the same OffersSchema shape as GetOffers.
        /// </summary>
        [Get("/offers/category/{categoryId}?bkz={bkz}&langCode={langCode}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<OffersSchema>> GetOffersByCategory([Authorize] string authToken, string categoryId, string bkz, string langCode);
    }
}
