/*
 * Sends app analytics events to a remote endpoint without making callers wait. One shared client
 * is reached through Instance. PostEvent builds an AnalyticsDataModel from its arguments and
 * device data, then starts EventPOST in the background. EventPOST posts the event through
 * IAnalyticsApi and reports any exception to Sentry, so callers never see the outcome.
 */
using RenbeTro.BaseApi.Abstractions;
using Polly;
using TortaRex.Api.Interfaces;
using TortaRex.Api.Schemas;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TortaRex.Api
{
    public class AnalyticsClient : BaseComponent
    {
        /// <summary>
        /// Guards the lazy creation of _instance so that concurrent first reads of Instance build
        /// only one client.
        /// </summary>
        private static object _syncRoot = new object();
        private static AnalyticsClient _instance;
        /// <summary>
        /// Sent as the X-API-Authorization header on every post.
        /// </summary>
        private const string API_KEY = "<API_KEY>";
        // BASE_URL is the default; the environment variable ANALYTICS_BASE_URL, when set, names another server.
        private const string BASE_URL = "https://api.apps.shop.example";

        public static AnalyticsClient Instance
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_instance == null)
                        _instance = new AnalyticsClient();
                }
                return _instance;
            }
        }

        private AnalyticsClient()
        {
        }

        public void PostEvent(string userId, string appUserId, string eventName, Dictionary<string, string> eventProperties = null)
        {
            //generate payload
            AnalyticsDataModel payload;

            try
            {
                // When offline, the event is dropped rather than queued.
                if (!IsOnline) return;

                payload = new AnalyticsDataModel()
                {
                    AppId = AppInfo.PackageName,
                    EventName = eventName,
                    EventProperties = eventProperties,
                    Id = Guid.NewGuid().ToString(),
                    Timestamp = DateTime.Now,
                    Platform = DeviceInfo.Platform.ToString(),
                    DeviceId = userId,
                    AppUserId = appUserId,
                };

                // The task is not awaited and EventPOST's result tuple is discarded, so failures
                // appear only in its Sentry reports.
                Task.Factory.StartNew(async () => { await EventPOST(payload); });
            }
            catch (Exception ex)
            {
                // Errors while building the payload are reported and swallowed, and the caller is
                // never told.
                Sentry.SentrySdk.CaptureException(ex);
            }
        }

        #region Private Methods

        private async Task<(HttpStatusCode response, string content)> EventPOST(AnalyticsDataModel payload)
        {
            try
            {
                // The base URL is resolved on each post, so a changed ANALYTICS_BASE_URL applies
                // from the next event.
                IAnalyticsApi apiResponse = GetRestService<IAnalyticsApi>(Environment.GetEnvironmentVariable("ANALYTICS_BASE_URL") ?? BASE_URL);
                var policyResult = await Policy.ExecuteAndCaptureAsync(async () =>
               await apiResponse.PostEvent(API_KEY, payload));

                // Any non-null body counts as OK whatever the HTTP status, and a null body maps to
                // BadRequest.
                if (policyResult.Result.Content != null)
                    return (HttpStatusCode.OK, policyResult.Result.Content);

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        #endregion
    }
}
