namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Refit;
    using VelreVel.AppBackend.Model;

    /// <summary>
    /// Interface provides various methods for Geofence API calls.
    /// </summary>
    public interface IGeofenceApi
    {
        /// <summary>
        /// Gets the Geofence regions.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>REST task result with a list of geofences.</returns>
        [Get("/api/geofence")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<IEnumerable<GeofenceRegion>>> GetGeofences([Authorize] string authToken);

        /// <summary>
        /// Submit a Geofence Event.
        /// </summary>
        /// <param name="body">The body with <see cref="GeofenceEventRequest"/>.</param>    
        /// <param name="authToken">The authentication token.</param>
        [Post("/api/geofence")]
        [Headers("Authorization: Bearer")]
        Task SubmitGeofenceEvent(GeofenceEventRequest body, [Authorize] string authToken);
    }
}
