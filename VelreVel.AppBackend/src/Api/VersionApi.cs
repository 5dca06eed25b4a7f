/*
 * Wraps the version endpoints of IVersionApi in a lazily created singleton whose public methods
 * report results through ApiEvents instead of return values. Setup must run first to store the
 * shared static token; each public method then returns silently when offline, throws if no token
 * is stored, and calls a private helper. Each helper builds a Refit client from Config.BaseUri,
 * runs the request through Policy.ExecuteAndCaptureAsync and turns the outcome into a status code
 * and content tuple. Exceptions from the public methods' own work are sent to Sentry and
 * swallowed, so callers learn of success only through the raised events.
 */
namespace VelreVel.AppBackend.Api
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using VelreVel.AppBackend;
    using VelreVel.AppBackend.Api.Interfaces;
    using VelreVel.AppBackend.Events;
    using VelreVel.AppBackend.Events.Models;
    using VelreVel.AppBackend.Model;
    using VelreVel.AppBackend.Resources;
    using VelreVel.AppBackend.Security;
    using Polly;
    using Refit;

    /// <summary>
    /// Version Generic API.
    /// </summary>
    public class VersionApi : ApiBase
    {
        /// <summary>
        /// Lock object that serializes the null check and creation of the singleton in Instance.
        /// </summary>
        private static readonly object _syncroot = new object();
        private static VersionApi _instance;
        /// <summary>
        /// Shared by every call from every thread; it stays null until Setup succeeds, and each
        /// public method throws until then.
        /// </summary>
        private static string _authToken;

        /// <summary>
        /// Gets a static instance of <see cref="VersionApi"/> .
        /// </summary>
        public static VersionApi Instance
        {
            // The lock keeps two threads that read Instance at the same moment from each building
            // an instance; ??= constructs only while the field is still null.
            get { lock (_syncroot) { _instance ??= new VersionApi(); } return _instance; }
        }

        /// <summary>
        /// Setups the VersionApi service.
        /// </summary>
        /// <param name="authenticationToken">An Api authentication token. Use <see cref="DataEncryption"/> to obtain one.</param>
        public static void Setup(string authenticationToken)
        {
            // A null or empty token is rejected here, and any token stored by an earlier call
            // stays in place.
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }

            // Reading Instance here also constructs the singleton if it does not exist yet. The
            // token passes through Base64Encode before it is stored, so helpers receive the stored
            // form, not the raw argument.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private VersionApi()
        {
            // Runs once, because the private constructor is reached only through the locked
            // Instance getter.
            SslValidator.Initialize();
        }

        /// <summary>
        /// Gets all versions.
        /// </summary>
        public async Task GetVersions()
        {
            // The online check comes before the token check, so a missing Setup does not throw
            // while offline. The call simply ends without raising an event.
            if (IsOnline == false)
            {
                return;
            }

            // This check sits outside the try block, so the exception reaches the caller instead
            // of being sent to Sentry.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // Only the content of the tuple is used; the status code the helper picked is
                // ignored here.
                var result = await VersionsGET(_authToken);

                // Null content from any failure path and an empty list are treated alike, so
                // subscribers get no event at all when the request fails.
                if (result.content != null && result.content.Any())
                {
                    ApiEvents.Instance.Version.RaiseVersionListReceivedEvent(this, new VersionListReceivedEventArgs(result.content));
                }
            }
            catch (Exception e)
            {
                // Reports the error and swallows it; the awaiting caller sees a completed task.
                Sentry.SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Gets the request version info.
        /// </summary>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>Task with result.</returns>
       
        private async Task<(HttpStatusCode httpStatusCode, IEnumerable<VersionInfo> content)> VersionsGET(string authToken)
        {
            try
            {
                // A new Refit client is built on each call. A malformed base address surfaces as
                // UriFormatException and is handled by the first catch.
                var apiResponse = RestService.For<IVersionApi>(Config.BaseUri);
                PolicyResult<ApiResponse<IEnumerable<VersionInfo>>> policyResult = null;

                // ExecuteAndCaptureAsync records a failure in the returned PolicyResult instead of
                // rethrowing it, so request errors mostly arrive here as data.
                policyResult = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetVersions(authToken);
                });

                // The status codes are chosen locally and are not the server's code. Non-null
                // content maps to OK, and a null body maps to BadRequest whether the server
                // answered 404 or 500.
                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ufeEx)
            {
                // Exception types map to fixed codes: UriFormatException to BadRequest,
                // ArgumentException to BadGateway, and anything else to InternalServerError in the
                // last catch. The general catch has to come last.
                Sentry.SentrySdk.CaptureException(ufeEx);

                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException aEx)
            {
                Sentry.SentrySdk.CaptureException(aEx);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception stEx)
            {
                Sentry.SentrySdk.CaptureException(stEx);
                return (HttpStatusCode.InternalServerError, null);
            }
        }


        /// <summary>
        /// Method to send device information.
        /// </summary>
        /// <param name="data">Device data information.</param>
        public void SendDeviceInfo(DeviceData data)
        {
            // Device upload follows the same gate as the other methods: it is skipped while
            // offline and throws without a token.
            if (IsOnline == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The tuple from the helper is not inspected, and no event is raised for a device
                // upload.
                DeviceInfoPOST(data, _authToken);
            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
            }
        }



        /// <summary>
        /// Sends the device information.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>Task with result</returns>
     
        private async Task<(HttpStatusCode httpStatusCode, DeviceData content)> DeviceInfoPOST(DeviceData body, string authToken)
        {
            try
            {
                // Uses the same client construction and status mapping as VersionsGET; only the
                // request and the content type differ.
                var apiResponse = RestService.For<IVersionApi>(Config.BaseUri);
                PolicyResult<ApiResponse<DeviceData>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    // UploadDeviceInfo takes the body first and the token second, the reverse of
                    // the token-first order used by the GET calls.
                    return await apiResponse.UploadDeviceInfo(body, authToken);
                });

                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ufeEx)
            {
                Sentry.SentrySdk.CaptureException(ufeEx);

                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException aEx)
            {
                Sentry.SentrySdk.CaptureException(aEx);

                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception stEx)
            {
                Sentry.SentrySdk.CaptureException(stEx);

                return (HttpStatusCode.InternalServerError, null);
            }
        }

        /// <summary>
        /// Gets the latest version.
        /// </summary>
        /// <param name="appId">The application identifier.</param>
        /// <param name="platform">The platform.</param>
        public async Task GetLatestVersion(string appId, string platform)
        {
            if (IsOnline == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The application id and platform are passed through unchecked; empty values go
                // straight into the request.
                var result = await LatestVersionGET(appId, platform, _authToken);

                if (result.content != null && result.content.Any())
                {
                    // Only the first element of the returned list is published as the latest
                    // version, so the result depends on the order the server sends.
                    ApiEvents.Instance.Version.RaiseLatestVersionReceivedEvent(this, new VersionReceivedEventArgs(result.content.First()));
                }
            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
            }
        }


        /// <summary>
        /// Gets the requested latest test version for a platform.
        /// </summary>
        /// <param name="appid">The application id.</param>
        /// <param name="platform">The platform.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>Task with result</returns>
       
        private async Task<(HttpStatusCode httpStatusCode, IEnumerable<VersionInfo> content)> LatestVersionGET(
            string appid,
            string platform,
            string authToken)
        {
            try
            {
                // Same pattern as VersionsGET, with appid and platform forwarded to
                // IVersionApi.GetLatestVersion.
                var apiResponse = RestService.For<IVersionApi>(Config.BaseUri);
                PolicyResult<ApiResponse<IEnumerable<VersionInfo>>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetLatestVersion(appid, platform, authToken);
                });

                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ufeEx)
            {
                Sentry.SentrySdk.CaptureException(ufeEx);

                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException aEx)
            {
                Sentry.SentrySdk.CaptureException(aEx);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception stEx)
            {
                Sentry.SentrySdk.CaptureException(stEx);
                return (HttpStatusCode.InternalServerError, null);
            }
        }



        /// <summary>
        /// Gets the requested Version.
        /// </summary>
        /// <param name="versionId">The version identifier.</param>
        public async Task GetVersion(string versionId)
        {
            if (IsOnline == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The endpoint returns a list even for a single version id, so the helper's
                // content is an enumerable.
                var result = await VersionGET(versionId, _authToken);

                if (result.content != null && result.content.Any())
                {
                    // Publishes only the first item. If the list has several entries, the rest are
                    // dropped; an empty list raises nothing.
                    ApiEvents.Instance.Version.RaiseRequestedVersionReceivedEvent(this, new VersionReceivedEventArgs(result.content.First()));
                }
            }
            catch (Exception e)
            {
                Sentry.SentrySdk.CaptureException(e);
            }
        }


        /// <summary>
        /// Gets the specific version.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns>Task with result</returns>
        
        private async Task<(HttpStatusCode httpStatusCode, IEnumerable<VersionInfo> content)> VersionGET(string id, string authToken)
        {
            try
            {
                var apiResponse = RestService.For<IVersionApi>(Config.BaseUri);
                PolicyResult<ApiResponse<IEnumerable<VersionInfo>>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    // The id is passed as given; a null or empty versionId is not checked before
                    // the request.
                    return await apiResponse.GetVersion(id, authToken);
                });

                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ufeEx)
            {
                Sentry.SentrySdk.CaptureException(ufeEx);

                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException aEx)
            {
                Sentry.SentrySdk.CaptureException(aEx);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception stEx)
            {
                Sentry.SentrySdk.CaptureException(stEx);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

    }
}
