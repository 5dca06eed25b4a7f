namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface provides method calls for getting advertisements from the web api.
    /// </summary>

    public interface IAdvertisements
    {
        /// <summary>
        /// Gets the ads.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>>An API response of Type <see cref="AdvertisementModel"/> in an async manner.</returns>
        [Post("/ads")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<List<AdvertisementModel>>> RequestAds([Authorize] string authToken, [Body] AdRequest body);
    }
}
