/*
 * Refit contract for the login service: OAuth2 token requests, provider logins, token refresh and
 * user registration, each returning an ApiResponse so callers see both the status and the body.
 */
using Real.MELBENO.Schemas;
using Refit;
using System.Threading.Tasks;

namespace Real.MELBENO.Interfaces
{
    public interface ILogin
    {
        /// <summary>
        /// Credentials are sent form-encoded, as OAuth2 token endpoints expect.
        /// </summary>
        [Post("/oauth2/token")]
        Task<ApiResponse<TokenSchema>> RequestLogin(
                    [Body(BodySerializationMethod.UrlEncoded)] RossoLoginRequest body);

        [Post("/login")]
        Task<ApiResponse<RapLoginResponseBody>> RequestProviderLogin(
                    [Body] RapLoginRequestBody body);

        /// <summary>
        /// Shares the token path with RequestLogin; the caller supplies the whole Authorization
        /// header value, for example a Basic credential.
        /// </summary>
        [Post("/oauth2/token")]
        Task<ApiResponse<TokenSchema>> RefreshToken(
                    [Header("Authorization")] string basic,
                    [Body(BodySerializationMethod.UrlEncoded)] RossoRefreshTokenRequest body);

        /// <summary>
        /// The explicit header matches the form-encoded body.
        /// </summary>
        [Headers("Content-Type: application/x-www-form-urlencoded")]
        [Post("/users")]
        Task<ApiResponse<RossoRegisterResponseBody>> Register(
                    [Header("Authorization")] string authorization,
                    [Body(BodySerializationMethod.UrlEncoded)]  RossoRegisterRequestBody body);

        [Post("/users/register/social")]
        Task<ApiResponse<RapRegisterResponseBody>> RequestProviderRegister(
                    [Body] RapRegisterRequestBody body);

        [Post("/users/register/social/merge")]
        Task<ApiResponse<RapRegisterResponseBody>> RequestProviderMerge(
                    [Body] RapMergeRequestBody body);
    }
}
