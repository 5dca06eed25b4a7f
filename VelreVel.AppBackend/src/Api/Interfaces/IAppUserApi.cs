namespace VelreVel.AppBackend.Api.Interfaces
{
    using System.Threading.Tasks;
    using VelreVel.AppBackend.Model;
    using Refit;

    /// <summary>
    /// Interface provides various methods for App User Api.
    /// </summary>
    public interface IAppUserApi
    {
        /// <summary>
        /// Get the app user by id.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="id">The id.</param>
        /// <returns>Returns an instance of <see cref="AppUser"/> with request result.</returns>
        [Get("/users/{id}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<AppUser>> GetUserById([Authorize] string authToken, string id);

        /// <summary>
        /// Gets the user by number.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>Returns an instance of <see cref="AppUser"/> with request result.</returns>
        [Post("/users/byNumber")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<AppUser>> GetUserByNumber([Authorize] string authToken, [Body] AppUserByRossoRequest body);

        /// <summary>
        /// Requests information about an App User object.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>Task with result</returns>
        [Post("/users")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<AppUser>> RequestUser([Authorize] string authToken, [Body] AppUserRequest body);

        /// <summary>
        /// Sends POST request to create new user.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="body">The body.</param>
        /// <returns>Returns result of type <see cref="string"/>.</returns>
        [Post("/users/addNew")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<string>> CreateNewUser([Authorize] string authToken, [Body] AppUser body);

        /// <summary>
        /// Sends PUT request to update user.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <param name="id">The id.</param>
        /// <param name="body">The body.</param>
        /// <returns>Returns result of type <see cref="string"/>.</returns>
        [Put("/users/update/{id}")]
        [Headers("Authorization: Bearer")]
        Task<ApiResponse<string>> UpdateUser([Authorize] string authToken, string id, [Body] AppUser body);
    }
}
