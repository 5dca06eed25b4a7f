/*
 * Refit contract for the SCIM endpoints of the signed-in user: reading, replacing, patching and
 * deleting the profile and managing its addresses. Every call except password recovery takes the
 * caller's Authorization header value, and each method maps to one HTTP request on the Refit-built
 * client.
 */
using System.Threading.Tasks;
using Real.MELBENO.Schemas;
using Refit;

namespace Real.MELBENO.Interfaces
{
    public interface IUsers
    {
        /// <summary>
        /// The body is a raw string, so the caller must pass ready-made JSON; the link template
        /// travels in its own header.
        /// </summary>
        [Headers("Content-Type: application/json")]
        [Post("/microservice/scim/users/.password-forget")]
        Task<ApiResponse<RossoRecoveryResponseBody>> PasswordRecovery(
                     [Header("X-TOKEN-LINK-TEMPLATE")] string linkTemplate,
                     [Body] string body);

        [Get("/microservice/scim/users/me")]
        Task<ApiResponse<Schemas.Generated.User>> GetUser(
                    [Header("Authorization")] string oauth);

        /// <summary>
        /// The path value follows /me with no separator added, and the response body comes back as
        /// a plain string.
        /// </summary>
        [Get("/microservice/scim/users/me{path}")]
        Task<ApiResponse<string>> GetUserProperty(
                    [Header("Authorization")] string oauth,
                    [AliasAs("path")] string path);

        [Put("/microservice/scim/users/me")]
        Task<ApiResponse<Schemas.Generated.User>> UpdateUser(
                    [Header("Authorization")] string oauth,
                    [Body] Schemas.Generated.User body);

        /// <summary>
        /// Sends an array of PatchSchema operations instead of the whole user, unlike the PUT
        /// above.
        /// </summary>
        [Patch("/microservice/scim/users/me")]
        Task<ApiResponse<Schemas.Generated.User>> UpdateUserProperty(
                    [Header("Authorization")] string oauth,
                    [Body] PatchSchema[] body);

        /// <summary>
        /// Deletes by an explicit uuid rather than /me and sends a string dictionary as the request
        /// body.
        /// </summary>
        [Delete("/microservice/scim/users/{uuid}")]
        Task<ApiResponse<string>> DeleteUser(
                    [Header("Authorization")] string oauth,
                    [AliasAs("uuid")] string uuid,
                    [Body] System.Collections.Generic.Dictionary<string, string> body);

        [Get("/microservice/scim/users/me/addresses")]
        Task<ApiResponse<System.Collections.Generic.List<Schemas.Generated.Address>>> GetAddresses(
                    [Header("Authorization")] string oauth);

        [Post("/microservice/scim/users/me/addresses")]
        Task<ApiResponse<Schemas.Generated.Address>> AddAddress(
                    [Header("Authorization")] string oauth,
                    [Body] Schemas.Generated.Address address);

        [Put("/microservice/scim/users/me/addresses/{uuid}")]
        Task<ApiResponse<Schemas.Generated.Address>> UpdateAddress(
                    [Header("Authorization")] string oauth,
                    [AliasAs("uuid")] string uuid,
                    [Body] Schemas.Generated.Address address);

        [Delete("/microservice/scim/users/me/addresses/{uuid}")]
        Task<ApiResponse<string>> DeleteAddress(
                    [Header("Authorization")] string oauth,
                    [AliasAs("uuid")] string uuid);
    }
}
