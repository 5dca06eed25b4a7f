/*
 * Wraps the backend's geofence endpoints behind a lazily created singleton that shares one static,
 * encoded auth token. Setup must run before GetGeofences or SendGeofenceEvent is used while
 * online; otherwise they throw or report to Sentry. Each public method checks IsOnline, then calls
 * a private helper. The helper builds the Refit service for Config.BaseUri, runs the request
 * through the Policy member's ExecuteAndCaptureAsync, and turns the outcome into an HTTP status
 * code plus payload. Most errors go to Sentry and become empty or default results rather than
 * being rethrown.
 */
using RenbeTro.BaseApi.Abstractions;
using Polly;
using Polly.Retry;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Refit;
using Sentry;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace VelreVel.AppBackend.Api
{
    public class GeofenceApi : ApiBase
    {
        /// <summary>
        /// Created once, on the first read of Instance.
        /// </summary>
        private static GeofenceApi _instance = null;
        private static object _syncroot = new object();
        /// <summary>
        /// Shared by all callers. It holds the Base64Encode output of the token passed to Setup,
        /// not the raw token.
        /// </summary>
        private static string _authToken;

        public static GeofenceApi Instance
        {
            get
            {
                // The null check runs under the lock, so concurrent first reads create only one
                // instance.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new GeofenceApi();
                    }
                }

                return _instance;
            }
        }

        public static void Setup(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }

            // Reading Instance here creates the singleton, running SslValidator.Initialize, if it
            // does not exist yet. Calling Setup again replaces the token for every later request.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private GeofenceApi()
        {
            SslValidator.Initialize();
        }

        /// <summary>
        /// There are three outcomes: null when offline, an empty list when the request fails or
        /// returns no content, and the server's regions otherwise. When online with no token, it
        /// throws before any request is made.
        /// </summary>
        public async Task<IEnumerable<GeofenceRegion>> GetGeofences()
        {
            if (this.IsOnline)
            {
                // This throw is outside the try, so it reaches the caller instead of Sentry.
                if (string.IsNullOrEmpty(_authToken))
                {
                    throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
                }

                try
                {
                    var result = await GeofencesGET(_authToken);
                    // The helper reports OK only together with non-null content, so both checks
                    // pass together. Any other status falls through to the empty list.
                    if (result.GeofencesResponse != null)
                    {
                        if (result.statusCode == HttpStatusCode.OK)
                        {
                            return result.GeofencesResponse;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }

                return new List<GeofenceRegion>();
            }

            return null;
        }

        /// <summary>
        /// This is async void, so the caller cannot await it or see whether the event was
        /// delivered. Failures, including a missing token, are only reported to Sentry.
        /// </summary>
        public async void SendGeofenceEvent(string appUserId, string geofenceId, GeofenceState state)
        {
            if (this.IsOnline)
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    SentrySdk.CaptureException(new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first."));
                    return;
                }

                try
                {
                    // The returned status is discarded, so the caller never learns the outcome.
                    // Timestamp is local time from DateTime.Now.
                    await GeofencesEventPOST(_authToken, new GeofenceEventRequest { AppUserId = appUserId, GeofenceId = geofenceId, State = state, Timestamp = DateTime.Now });
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }
        }

        /// <summary>
        /// Outcomes map to status codes as follows: content present gives OK; null content or a
        /// UriFormatException gives BadRequest; an ArgumentException gives BadGateway; any other
        /// exception gives InternalServerError. Each caught exception goes to Sentry. The status is
        /// a local classification, not the server's response code.
        /// </summary>
        private async Task<(HttpStatusCode statusCode, IEnumerable<GeofenceRegion> GeofencesResponse)> GeofencesGET(string authToken)
        {
            (HttpStatusCode statusCode, IEnumerable<GeofenceRegion> response) result = default;

            try
            {
                // A new Refit IGeofenceApi client bound to Config.BaseUri is obtained on every
                // call.
                var apiResponse = GetRestService<IGeofenceApi>(Config.BaseUri);

                var policyResult = await Policy
                   .ExecuteAndCaptureAsync(async () => await apiResponse.GetGeofences(authToken));

                if (policyResult.Result.Content != null)
                {

                    result = (HttpStatusCode.OK, policyResult.Result.Content);

                }
                else
                {
                    result = (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.InternalServerError, null);
            }

            return result;
        }

        private async Task<(HttpStatusCode statusCode, object)> GeofencesEventPOST(string authToken, GeofenceEventRequest body)
        {
            (HttpStatusCode statusCode, object response) result = default;

            try
            {
                var apiResponse = GetRestService<IGeofenceApi>(Config.BaseUri);

                var policyResult = await Policy
                   .ExecuteAndCaptureAsync(async () => { await apiResponse.SubmitGeofenceEvent(body, authToken); });

                // ExecuteAndCaptureAsync captures a failing call in its result instead of
                // throwing. Such failures land here as BadRequest without a Sentry report.
                if (policyResult.Outcome == OutcomeType.Successful)
                {

                    result = (HttpStatusCode.OK, null);
                }
                else
                {
                    result = (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.InternalServerError, null);
            }

            return result;
        }
    }
}
