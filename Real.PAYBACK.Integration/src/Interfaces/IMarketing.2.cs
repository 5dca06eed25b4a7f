/*
 * Refit contract for getting teaser data by environment and location, with a fixed channel auth
 * header sent on every request.
 */
using System.Threading.Tasks;
using Real.PAYBACK.Integration.Schemas;
using Refit;

namespace Real.PAYBACK.Integration.Interfaces
{
    public interface IMarketing
    {
        [Headers("x-channel-auth: <CHANNEL_AUTH_KEY>")]
        [Get("/allaren/api/{environment}/location/{location}")]
        Task<ApiResponse<PaybackTeaserData>> GetTeaser([AliasAs("environment")] string environment, [AliasAs("location")] int location);
    }
}
