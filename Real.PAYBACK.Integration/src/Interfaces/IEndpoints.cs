/*
 * Refit contract for the account endpoints. Each call sends the user token in the X-Payback-Bearer
 * header and the client credentials in Authorization. Each call returns ApiResponse, so callers
 * check the status and content instead of catching exceptions for error codes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Real.PAYBACK.Integration.Schemas;
using Refit;

namespace Real.PAYBACK.Integration.Interfaces
{
    public interface IEndpoints
    {
        [Get("/accounts/me/balance.json")]
        Task<ApiResponse<PaybackAccountBalance>> GetAccountBalance([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic);

        [Get("/accounts/me/structure.json")]
        Task<ApiResponse<List<PaybackAccountStructure>>> GetAccountStructure([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic);

        /// <summary>
        /// Deletes the server-side cached balance, so a later balance request is not served from
        /// that cache.
        /// </summary>
        [Delete("/accounts/me/balance/.cache.json")]
        Task<ApiResponse<string>> DeleteCache([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic);

        [Delete("/oauth.json")]
        Task<ApiResponse<string>> Disconnect([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic);

        /// <summary>
        /// consentsIdentifier fills the path segment, so a value such as "abc" requests
        /// /accounts/me/consents/abc.json.
        /// </summary>
        [Get("/accounts/me/consents/{consentsIdentifier}.json")]
        Task<ApiResponse<PaybackConsents>> GetAccountConsents([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic, [AliasAs("consentsIdentifier")] string consentsIdentifier);

        /// <summary>
        /// The dictionary is sent as a form-urlencoded body, one key=value pair per entry.
        /// </summary>
        [Patch("/accounts/me/consents/{consentsIdentifier}.json")]
        Task<ApiResponse<PaybackConsents>> UpdateAccountConsents([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic, [AliasAs("consentsIdentifier")] string consentsIdentifier, [Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> body);

        /// <summary>
        /// The advanced view is fixed in the route, so every call sends the same query string.
        /// </summary>
        [Get("/users/me?view=advanced")]
        Task<ApiResponse<PaybackTokenStatus>> GetAccountTokenStatus([Header("X-Payback-Bearer")] string accessToken, [Header("Authorization")] string basic);
    }
}
