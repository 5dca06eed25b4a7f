/*
 * Declares the Refit POST endpoint for one analytics event, with the key sent as a header.
 */
using TortaRex.Api.Schemas;
using Refit;
using System.Threading.Tasks;

namespace TortaRex.Api.Interfaces
{
    public interface IAnalyticsApi
    {
        [Post("/api/v1/Analytics")]
        Task<ApiResponse<string>> PostEvent([Header("X-API-Authorization")] string authorization, [Body] AnalyticsDataModel body);
    }
}
