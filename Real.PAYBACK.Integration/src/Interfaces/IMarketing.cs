/*
 * Declares a Refit HTTP client whose GetTeaser call fetches news-app teaser data for one
 * environment and location, returned inside an ApiResponse.
 */
using Refit;
using Real.PAYBACK.Integration.Schemas;
using System.Threading.Tasks;

namespace Real.PAYBACK.Integration.Interfaces
{
    public interface IMarketing
    {
        [Get("/api/v1/sites/{environment}/locations/{location}/product-types/NEWSAPP")]
        Task<ApiResponse<PaybackTeaserData>> GetTeaser(
            string environment,
            int location);
    }
}
