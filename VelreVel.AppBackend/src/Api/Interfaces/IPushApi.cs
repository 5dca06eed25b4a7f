namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface for push registrations and sending through OneSignal.
    /// </summary>
    public interface IPushApi
    {
        /// <summary>
        /// ApiResponse holds the status instead of throwing, so check it before using Content.
        /// </summary>
        [Get("/push/users/{id}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<RegisteredPushUser>> GetPushUser(string id, [Authorize] string authToken);

        /// <summary>
        /// A plain Task reads no body, and Refit throws ApiException on a non-success status.
        /// </summary>
        [Post("/push/users")]
        [Headers("Authorization: Bearer")]
        Task CreatePushUser([Body] RegisteredPushUser body, [Authorize] string authToken);

        [Put("/push/users/{id}")]
        [Headers("Authorization: Bearer")]
        Task UpdatePushUser(string id, [Body] RegisteredPushUser body, [Authorize] string authToken);

        [Delete("/push/users/{id}")]
        [Headers("Authorization: Bearer")]
        Task DeletePushUser(string id, [Authorize] string authToken);

        /// <summary>
        /// Returns a plain Task, so nothing of the response body is read.
        /// </summary>
        [Post("/push/onesignal")]
        [Headers("Authorization: Bearer")]
        Task SendViaOneSignal([Body] OneSignalUserNotificationModel body, [Authorize] string authToken);
    }
}
