/*
 * Wraps five account calls (password login, provider login, registration, provider registration
 * and token refresh) behind callback-style entry points. Each public method first checks the base
 * component's IsOnline flag. It then awaits a private POST helper, which builds an ILogin REST
 * client for the given base URL and runs the call through the inherited Polly Policy. Each helper
 * folds the outcome into a tuple of an ErrorSchema status and a payload that is null on most
 * failures. The public method turns that tuple into exactly one of its two callbacks, passing the
 * caller's requestId back unchanged so concurrent requests can be told apart.
 */
using Newtonsoft.Json;
using Refit;
using Real.MELBENO.Interfaces;
using Real.MELBENO.Schemas;
using Sentry;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Real.MELBENO.Http
{
    /// <summary>
    /// Holds no fields of its own, so each call gets a fresh REST client from GetRestService and
    /// shares only what the base component holds, such as IsOnline and Policy.
    /// </summary>
    public class LoginComponent : Abstractions.BaseComponent
    {

        public LoginComponent() : base()
        { }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions; the callbacks
        /// are the only way a result comes back. On success the callback also receives the status
        /// built from the reason phrase.
        /// </summary>
        public async void RequestLogin(string baseUrl, RossoLoginRequest body, Action<TokenSchema, ErrorSchema, string> success, Action<ErrorSchema, string> failure, string requestId)
        {
            try
            {
                // The offline case fails at once with a locally built ErrorSchema (Code 521) and
                // never reaches the network or the POST helper.
                if (!IsOnline) { failure(new ErrorSchema { Code = 521, Message = "App is offline" }, requestId); return; }

                (ErrorSchema, TokenSchema) result = await RequestLoginPOST(baseUrl, body);

                // Success or failure is decided only by whether a payload came back, not by the
                // status code in Item1.
                if (result.Item2 != null)
                {
                    // The status object is passed next to the token, so a success callback can
                    // still read the HTTP status and reason phrase.
                    success(result.Item2, result.Item1, requestId);
                }
                else
                {
                    failure(result.Item1, requestId);
                }
            }
            catch (Exception ex)
            {
                // An exception here, including one thrown inside a callback, is only reported to
                // Sentry; neither callback runs, so a caller waiting on requestId hears nothing
                // further.
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Never throws to its caller: every path, including the three catch blocks, returns a
        /// tuple whose first item is an ErrorSchema from the base GetStatus.
        /// </summary>
        async Task<(ErrorSchema, TokenSchema)> RequestLoginPOST(string baseUrl, RossoLoginRequest body)
        {
            try
            {
                // Builds the client per call from baseUrl, so a malformed URL surfaces here as an
                // exception mapped by the catch blocks below.
                Interfaces.ILogin apiResponse = GetRestService<Interfaces.ILogin>(baseUrl);

                Polly.PolicyResult<ApiResponse<TokenSchema>> restResult = null;

                // ExecuteAndCaptureAsync returns a PolicyResult instead of throwing, so the Refit
                // ApiResponse is read from restResult.Result rather than from an exception.
                restResult = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.RequestLogin(body));

                // A non-null deserialized body is treated as success whatever the status code, and
                // its reason phrase becomes the status message.
                if (restResult.Result.Content != null)
                {
                    ApiResponse<TokenSchema> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.ReasonPhrase, null), response.Content);
                }
                else if (restResult.Result.Error != null)
                {
                    ApiResponse<TokenSchema> response = restResult.Result;

                    // With an error response the token is dropped and the status carries the Refit
                    // error's message and stack trace.
                    return (GetStatus(response.StatusCode, response.Error.Message, response.Error.StackTrace), null);
                }
                else
                {
                    // Reached when the response has neither content nor an error; it is reported
                    // as a 400 with a null payload, so the caller's failure callback fires.
                    return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);

                // A URI format problem is reported as 400 Bad Request.
                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);

                // An ArgumentException is reported as 502 Bad Gateway.
                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                // Any other exception becomes 500 with a null payload; this general catch has to
                // come after the specific ones or the code would not compile.
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }

        /// <summary>
        /// Same flow as RequestLogin but for the provider login body; unlike the password login,
        /// its helper can return a payload on an HTTP error, so success may fire for a rejected
        /// login.
        /// </summary>
        public async void RequestProviderLogin(string baseUrl, RapLoginRequestBody body, Action<RapLoginResponseBody, ErrorSchema, string> success, Action<ErrorSchema, string> failure, string requestId)
        {
            try
            {
                if (!IsOnline) { failure(new ErrorSchema { Code = 521, Message = "App is offline" }, requestId); return; }

                (ErrorSchema, RapLoginResponseBody) result = await RequestProviderLoginPOST(baseUrl, body);

                if (result.Item2 != null)
                {
                    success(result.Item2, result.Item1, requestId);
                }
                else
                {
                    failure(result.Item1, requestId);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Mirrors RequestLoginPOST except in the error branch, where the server's error body is
        /// recovered into the response type.
        /// </summary>
        async Task<(ErrorSchema, RapLoginResponseBody)> RequestProviderLoginPOST(string baseUrl, RapLoginRequestBody body)
        {
            try
            {
                Interfaces.ILogin apiResponse = GetRestService<Interfaces.ILogin>(baseUrl);

                Polly.PolicyResult<ApiResponse<RapLoginResponseBody>> restResult = null;

                restResult = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.RequestProviderLogin(body));

                if (restResult.Result.Content != null)
                {
                    ApiResponse<RapLoginResponseBody> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.ReasonPhrase, null), response.Content);
                }
                else if (restResult.Result.Error != null)
                {
                    ApiResponse<RapLoginResponseBody> response = restResult.Result;

                    // Only an ApiException carries the raw response body; for any other error type
                    // the cast yields null and nothing useful is read from the body.
                    ErrorSchema error = JsonConvert.DeserializeObject<ErrorSchema>((response.Error as ApiException)?.Content);

                    RapLoginResponseBody apiErrorResponse = null;

                    // When the body parses, its Code, Message and Description are copied into a
                    // RapLoginResponseBody, so the public method sees a non-null Item2 and calls
                    // success rather than failure. The caller must inspect Code to tell a server
                    // rejection from a real login.
                    if (error != null)
                    {
                        apiErrorResponse = new RapLoginResponseBody { Code = error.Code, Message = error.Message, Description = error.Description };
                    }

                    // apiErrorResponse stays null if the body did not parse, which routes the
                    // result to the failure callback with the status built here.
                    return (GetStatus(response.StatusCode, response.Error.Message, response.Error.StackTrace), apiErrorResponse);
                }
                else
                {
                    return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }

        /// <summary>
        /// Same flow as RequestLogin; the authentication string is forwarded untouched to the REST
        /// call alongside the registration body.
        /// </summary>
        public async void Register(string baseUrl, string authentication, RossoRegisterRequestBody body, Action<RossoRegisterResponseBody, ErrorSchema, string> success, Action<ErrorSchema, string> failure, string requestId)
        {
            try
            {
                if (!IsOnline) { failure(new ErrorSchema { Code = 521, Message = "App is offline" }, requestId); return; }

                (ErrorSchema, RossoRegisterResponseBody) result = await RegisterPOST(baseUrl, authentication, body);

                if (result.Item2 != null)
                {
                    success(result.Item2, result.Item1, requestId);
                }
                else
                {
                    failure(result.Item1, requestId);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Follows the RequestLoginPOST pattern: the error branch returns a null payload, so any
        /// HTTP error ends in the failure callback.
        /// </summary>
        async Task<(ErrorSchema, RossoRegisterResponseBody)> RegisterPOST(string baseUrl, string authentication, RossoRegisterRequestBody body)
        {
            try
            {
                Interfaces.ILogin apiResponse = GetRestService<Interfaces.ILogin>(baseUrl);

                Polly.PolicyResult<ApiResponse<RossoRegisterResponseBody>> restResult = null;

                // authentication is passed straight to ILogin.Register; this method neither checks
                // it nor adds a prefix.
                restResult = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.Register(authentication, body));

                if (restResult.Result.Content != null)
                {
                    ApiResponse<RossoRegisterResponseBody> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.ReasonPhrase, null), response.Content);
                }
                else if (restResult.Result.Error != null)
                {
                    ApiResponse<RossoRegisterResponseBody> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.Error.Message, response.Error.StackTrace), null);
                }
                else
                {
                    return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }

        /// <summary>
        /// Same flow as RequestProviderLogin, including success being called with an error-shaped
        /// body when the server's error response parses.
        /// </summary>
        public async void RequestProviderRegister(string baseUrl, RapRegisterRequestBody body, Action<RapRegisterResponseBody, ErrorSchema, string> success, Action<ErrorSchema, string> failure, string requestId)
        {
            try
            {
                if (!IsOnline) { failure(new ErrorSchema { Code = 521, Message = "App is offline" }, requestId); return; }

                (ErrorSchema, RapRegisterResponseBody) result = await RequestProviderRegisterPOST(baseUrl, body);

                if (result.Item2 != null)
                {
                    success(result.Item2, result.Item1, requestId);
                }
                else
                {
                    failure(result.Item1, requestId);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Mirrors RequestProviderLoginPOST, producing a RapRegisterResponseBody in both the
        /// content and the error branch.
        /// </summary>
        async Task<(ErrorSchema, RapRegisterResponseBody)> RequestProviderRegisterPOST(string baseUrl, RapRegisterRequestBody body)
        {
            try
            {
                Interfaces.ILogin apiResponse = GetRestService<Interfaces.ILogin>(baseUrl);

                Polly.PolicyResult<ApiResponse<RapRegisterResponseBody>> restResult = null;

                restResult = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.RequestProviderRegister(body));

                if (restResult.Result.Content != null)
                {
                    ApiResponse<RapRegisterResponseBody> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.ReasonPhrase, null), response.Content);
                }
                else if (restResult.Result.Error != null)
                {
                    ApiResponse<RapRegisterResponseBody> response = restResult.Result;

                    // Parses the ApiException body as an ErrorSchema, the same way as in
                    // RequestProviderLoginPOST.
                    ErrorSchema error = JsonConvert.DeserializeObject<ErrorSchema>((response.Error as ApiException)?.Content);

                    RapRegisterResponseBody apiErrorResponse = null;

                    if (error != null)
                    {
                        // Copies Code, Message and Description so a parsed server error reaches
                        // the caller through the success callback with those fields set.
                        apiErrorResponse = new RapRegisterResponseBody { Code = error.Code, Message = error.Message, Description = error.Description };
                    }

                    return (GetStatus(response.StatusCode, response.Error.Message, response.Error.StackTrace), apiErrorResponse);
                }
                else
                {
                    return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }

        /// <summary>
        /// Same flow as RequestLogin but returns a refreshed TokenSchema; the authentication string
        /// and refresh body are forwarded to the REST call.
        /// </summary>
        public async void RefreshToken(string baseUrl, string authentication, RossoRefreshTokenRequest body, Action<TokenSchema, ErrorSchema, string> success, Action<ErrorSchema, string> failure, string requestId)
        {
            try
            {
                if (!IsOnline) { failure(new ErrorSchema { Code = 521, Message = "App is offline" }, requestId); return; }

                (ErrorSchema, TokenSchema) result = await RefreshTokenPOST(baseUrl, authentication, body);

                if (result.Item2 != null)
                {
                    success(result.Item2, result.Item1, requestId);
                }
                else
                {
                    failure(result.Item1, requestId);
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Like RequestLoginPOST, any error response yields a null token, so only a response with
        /// content counts as a successful refresh.
        /// </summary>
        async Task<(ErrorSchema, TokenSchema)> RefreshTokenPOST(string baseUrl, string authentication, RossoRefreshTokenRequest body)
        {
            try
            {
                Interfaces.ILogin apiResponse = GetRestService<Interfaces.ILogin>(baseUrl);

                Polly.PolicyResult<ApiResponse<TokenSchema>> restResult = null;

                // Runs the refresh through the same inherited Policy as the other calls.
                restResult = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.RefreshToken(authentication, body));

                if (restResult.Result.Content != null)
                {
                    ApiResponse<TokenSchema> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.ReasonPhrase, null), response.Content);
                }
                else if (restResult.Result.Error != null)
                {
                    ApiResponse<TokenSchema> response = restResult.Result;

                    return (GetStatus(response.StatusCode, response.Error.Message, response.Error.StackTrace), null);
                }
                else
                {
                    // Neither content nor error: reported as 400 with no token, which sends the
                    // caller to failure.
                    return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadRequest, "Bad Reqeust", null), null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);

                return (GetStatus(HttpStatusCode.BadGateway, "Bad Gateway", null), null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                // Any other exception becomes 500 with no token, matching the other four helpers.
                return (GetStatus(HttpStatusCode.InternalServerError, "Internal Server Error", null), null);
            }
        }
    }
}
