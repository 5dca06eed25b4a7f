/*
 * Fetches the app's remote configuration for an app id and platform and returns the model or null
 * rather than raising events. Setup stores an encoded token in static state, and reading Instance
 * builds the singleton, whose constructor initialises SslValidator. ConfigGET turns the Refit call
 * into a status and model pair, and GetConfig reduces that pair to a single result.
 */
using RenbeTro.BaseApi.Logging;
using Polly;
using Refit;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Sentry;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelreVel.AppBackend.Api
{
    public class AppConfigApi
        : ApiBase
    {
        private static AppConfigApi _instance;
        private static string _authToken;

        private static readonly object _syncroot = new object();

        public static AppConfigApi Instance
        {
            get
            {
                lock(_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new AppConfigApi();
                    }
                }

                return _instance;
            }
        }
        public static void Setup(string authenticationToken)
        {
            if(string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }

            // Reading Instance creates the singleton, so Setup also runs the constructor.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private AppConfigApi()
        {
            SslValidator.Initialize();
        }

        public async Task<AppConfigModel> GetConfig(string appId, string platform)
        {
            // Offline returns null before the token is checked, so the result alone does not tell
            // an offline app from a failed request.
            if (!IsOnline)
            {
                return null;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var response = await ConfigGET(_authToken, appId, platform);

                if (response.Item2 != null && response.Item1 == HttpStatusCode.OK)
                {
                    return response.Item2;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }

            // Null is returned when ConfigGET reports anything other than OK with a body, or when
            // an exception reaches the catch above.
            return null;
        }

        /// <summary>
        /// Returns OK only when content arrived and BadRequest otherwise. UriFormatException maps
        /// to BadRequest, ArgumentException to BadGateway and anything else to InternalServerError,
        /// each with a null model.
        /// </summary>
        private async Task<(HttpStatusCode, AppConfigModel)> ConfigGET(string authToken, string appId, string platform)
        {
            try
            {
                var apiResponse = GetRestService<IAppConfigApi>(Config.BaseUri);
                PolicyResult<ApiResponse<AppConfigModel>> response = null;
                response = await Policy
                    .ExecuteAndCaptureAsync(
                        () => apiResponse.GetConfig(authToken, appId, platform)
                    );

                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else
                {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ufEx)
            {
                SentrySdk.CaptureException(ufEx);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException argEx)
            {
                SentrySdk.CaptureException(argEx);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }
    }
}
