/*
 * Requests advertisements for a bkz and position and reports results through
 * ApiEvents.Instance.Advertisements instead of a return value. Setup must store an encoded token
 * in static state before online requests can run, and reading Instance builds the singleton, whose
 * constructor runs SslValidator.Initialize. GetAdsForPosition checks connectivity and the token,
 * then sends an AdRequest via RequestAdsPOST. It turns the returned status and list into one of
 * three events: items found, OK with nothing, or failure.
 */
using RenbeTro.BaseApi.Logging;
using Polly;
using Refit;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace VelreVel.AppBackend.Api
{
    public class AdsApi
        : ApiBase
    {
        private static AdsApi _instance;
        /// <summary>
        /// Encoded token shared by every caller of this class. It is null until Setup succeeds, and
        /// while it is null or empty an online GetAdsForPosition call throws.
        /// </summary>
        private static string _authToken;

        private static readonly object _syncroot = new object();

        public static AdsApi Instance
        {
            get
            {
                lock(_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new AdsApi();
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

            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private AdsApi()
        {
            SslValidator.Initialize();
        }

        public async Task GetAdsForPosition(string bkz, string position)
        {
            // Passes a null language, which the main overload turns into "de", and the running
            // app's package name from Xamarin.Essentials.
            await GetAdsForPosition(bkz, position, null, AppInfo.PackageName);
        }

        public async Task GetAdsForPosition(string bkz, string position, string langCode)
        {
            await GetAdsForPosition(bkz, position, langCode, AppInfo.PackageName);
        }

        public async Task GetAdsForPosition(string bkz, string position, string langCode, string packageName)
        {
            // The offline check runs before the token check, so an offline call made without Setup
            // raises a failure event instead of throwing.
            if (!IsOnline)
            {
                ApiEvents.Instance.Advertisements.RaiseRequestCompleteEvent(
                    this,
                    new AdEventArgs(
                            bkz: bkz,
                            position: position,
                            success: false,
                            message: "APP CURRENTLY OFFLINE"
                        )
                    );

                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            // A null or empty language code is sent as "de".
            if (string.IsNullOrEmpty(langCode))
            {
                langCode = "de";
            }

            try
            {
                var cmd = new AdRequest()
                {
                    AppId = packageName,
                    Position = position,
                    StoreBkz = bkz,
                    LangCode = langCode,
                };

                var response = await RequestAdsPOST(_authToken, cmd);

                // A non-empty list with OK status goes to the success constructor, which sets
                // IsSuccess true and Message "OK".
                if ((response.Item2 != null) && response.Item2.Any() && response.Item1 == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Advertisements.RaiseRequestCompleteEvent(
                        this,
                        new AdEventArgs(
                            bkz: bkz,
                            position: position,
                            items: response.Item2
                        )
                    );
                }
                else if ((response.Item2 == null || !response.Item2.Any()) && response.Item1 == HttpStatusCode.OK)
                {
                    // An empty list still counts as success; with status OK the message reads "OK
                    // - No Content".
                    ApiEvents.Instance.Advertisements.RaiseRequestCompleteEvent(
                    this,
                    new AdEventArgs(
                            bkz: bkz,
                            position: position,
                            success: true,
                            message: $"{response.Item1} - No Content"
                        )
                    );
                }
                else
                {
                    // Any other status yields a failed event, e.g. BadRequest when no body arrived
                    // gives "BadRequest - FAILED".
                    ApiEvents.Instance.Advertisements.RaiseRequestCompleteEvent(
                        this,
                        new AdEventArgs(
                            bkz: bkz,
                            position: position,
                            success: false,
                            message: $"{response.Item1} - FAILED"
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                // Handlers run synchronously inside RaiseRequestCompleteEvent, so an exception
                // thrown by a subscriber lands here and is sent to Sentry, and no further event is
                // raised.
                SentrySdk.CaptureException(ex);
            }
        }

        /// <summary>
        /// Maps the call's outcome to a status and list. It returns OK with the body whenever
        /// content arrived and BadRequest otherwise. A malformed base URI gives BadRequest, an
        /// ArgumentException such as a null base URI in GetRestService gives BadGateway, and
        /// anything else gives InternalServerError; every error path returns a null list.
        /// </summary>
        private async Task<(HttpStatusCode, List<AdvertisementModel>)> RequestAdsPOST(string authToken, AdRequest body)
        {
            try
            {
                var apiResponse = GetRestService<IAdvertisements>(Config.BaseUri);
                PolicyResult<ApiResponse<List<AdvertisementModel>>> response = null;
                response = await Policy
                    .ExecuteAndCaptureAsync(
                        () => apiResponse.RequestAds(authToken, body)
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
