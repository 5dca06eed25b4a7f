namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for app versions and device information.
    /// </summary>
    public interface IVersionApi
    {
        /// <summary>
        /// Nothing here sorts the list; it keeps the backend's order.
        /// </summary>
        [Get("/versions")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<VersionInfo>>> GetVersions([Authorize] string authToken);

        /// <summary>
        /// The response is read back as DeviceData.
        /// </summary>
        [Post("/devices")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<DeviceData>> UploadDeviceInfo([Body] DeviceData body, [Authorize] string authToken);

        /// <returns>The app's versions, newest first.</returns>
        [Get("/versions/latest/{appId}/{platform}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<VersionInfo>>> GetLatestVersion(string appId, string platform, [Authorize] string authToken);

        /// <summary>
        /// A single id is still read as a list.
        /// </summary>
        [Get("/versions/{id}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<VersionInfo>>> GetVersion(string id, [Authorize] string authToken);
    }
}
