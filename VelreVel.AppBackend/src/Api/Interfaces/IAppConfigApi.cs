namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for API App Configuration.
    /// </summary>
    public interface IAppConfigApi
    {
        /// <summary>
        /// Method to get app configuration.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="appId">Application Id.</param>
        /// <param name="platfrom">Platfrom.</param>
        /// <returns>Returns an instance of <see cref="AppConfigModel"/> with request result.</returns>
        [Get("/config/{appId}/{platfrom}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<AppConfigModel>> GetConfig([Authorize] string authToken, string appId, string platfrom);
    }
}
