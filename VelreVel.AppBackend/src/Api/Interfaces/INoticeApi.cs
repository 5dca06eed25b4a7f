namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for the app notice.
    /// </summary>
    public interface INoticeApi
    {
        /// <summary>
        /// Refit puts authToken into the Bearer Authorization header.
        /// </summary>
        [Get("/notice/{appId}/{platform}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<AppNoticeModel>> GetNotice([Authorize] string authToken, string appId, string platform);
    }
}
