/*
 * Wraps the backend's push-user endpoints behind a lazily created singleton that shares one static
 * auth token across all calls. Setup must run first: it Base64-encodes the token it is given, and
 * every public method throws InvalidOperationException while that token is empty. Each public
 * method checks IsOnline and then hands off to a private verb method. That method builds a Refit
 * client for Config.BaseUri, runs the call through Policy.ExecuteAndCaptureAsync, and turns the
 * outcome or any exception into a (status, result) tuple, reporting exceptions to Sentry. Only the
 * read path raises an event carrying its result; create, update, delete and the notification send
 * give the caller nothing back.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Polly;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Events.Models;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Refit;
using Sentry;

namespace VelreVel.AppBackend.Api
{
    /// <summary>
    ///     Hold methods for CRUD operations on user resources controlling push notifications
    /// </summary>
    public class PushApi : ApiBase
    {
        /// <summary>
        /// The synchronization root
        /// </summary>
        private static object _syncroot = new object();

        /// <summary>
        ///     Represents the singleton pattern for the Push Api Manager class
        /// </summary>
        private static PushApi _instance;

        /// <summary>
        /// Base64-encoded token set by Setup and passed to every request. It is static, so all
        /// callers share it, and a later Setup call replaces it for everyone.
        /// </summary>
        private static string _authToken;

        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        /// <returns></returns>
        public static PushApi Instance
        {
            get
            {
                // The lock covers only the null check and the creation, so concurrent first
                // callers still get a single instance; the field is read for the return after the
                // lock is released.
                lock (_syncroot)
                    if (_instance == null)
                    {
                        // Construction runs SslValidator.Initialize, so the first access to
                        // Instance, from any path, carries that side effect.
                        _instance = new PushApi();
                    }
            
                return _instance;
            }
        }

        /// <summary>
        ///     Initilaizes the push Api to do CRUD operations on resources
        /// </summary>
        /// <param name="authenticationToken">The authentication token.</param>
        public static void Setup(string authenticationToken)
        {
            // Only null and empty strings are rejected; any other string, including whitespace, is
            // encoded and stored.
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }
            // Going through Instance creates the singleton if it does not exist yet, so Setup also
            // triggers the constructor. The token is kept in encoded form, not as passed in.
            _authToken = Instance.Base64Encode(authenticationToken);
        }
        /// <summary>
        ///     Prevents a default instance of the <see cref="PushApi" /> class from being created.
        /// </summary>
        private PushApi()
        {
            SslValidator.Initialize();
        }

        #region READ

        /// <summary>
        /// Gets the push user.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public async Task GetPushUser(string id)
        {
            // When offline, an empty PushUserReceivedEventArgs is raised instead of making a
            // request, so subscribers waiting on the event still get a reply.
            if (!IsOnline)
            {
                ApiEvents.Instance.Push.RaisePushUserReceivedEvent(this, new PushUserReceivedEventArgs());
                return;
            }

            // This check sits outside the try block, so a missing token reaches the caller as an
            // exception rather than being reported to Sentry.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var result = await GET(id, _authToken);

                // GET returns a null model for every failure label it produces, so subscribers get
                // the same empty args for "no user" as for an error.
                if (result.model != null)
                {
                    ApiEvents.Instance.Push.RaisePushUserReceivedEvent(this, new PushUserReceivedEventArgs(result.model));
                }
                else
                {
                    ApiEvents.Instance.Push.RaisePushUserReceivedEvent(this, new PushUserReceivedEventArgs());
                }
            }
            catch (Exception e)
            {
                // Exceptions that escape GET or an event handler are reported and swallowed, and
                // no event is raised for that call.
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Gets the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="authToken">The authorization token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, RegisteredPushUser model)> GET(string id, string authToken)
        {
            try
            {
                // A new Refit client is built on every call; the base address comes from
                // Config.BaseUri each time.
                IPushApi apiResponse = RestService.For<IPushApi>(Config.BaseUri);

                PolicyResult<ApiResponse<RegisteredPushUser>> response = null;

                // ExecuteAndCaptureAsync stores an exception captured by the policy in the
                // PolicyResult instead of throwing it here.
                response = await Policy.ExecuteAndCaptureAsync( async () => await apiResponse.GetPushUser(id, authToken));
                
                // The returned status is chosen here rather than read from the response: non-null
                // Content maps to OK and null Content maps to BadRequest.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);

            }
            catch (UriFormatException e)
            {
                // These catch blocks label exceptions that were not captured by the policy,
                // including ones thrown while building the client. UriFormatException becomes
                // BadRequest, ArgumentException becomes BadGateway, and anything else becomes
                // InternalServerError, each after a Sentry report.
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        #endregion

        #region CREATE

        /// <summary>
        /// Posts the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public async Task AddPushUser(RegisteredPushUser data)
        {
            // When offline, the create is skipped with no event and no exception, so the caller
            // cannot tell that it did not happen.
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                await POST(data, _authToken);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Posts the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, bool completed)> POST(RegisteredPushUser data, string authToken)
        {
            try
            {
                IPushApi apiResponse = RestService.For<IPushApi>(Config.BaseUri);

                // An exception from CreatePushUser that the policy captures becomes a
                // non-successful Outcome rather than reaching the catch blocks below.
                PolicyResult response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.CreatePushUser(data, authToken);
                });

                // Success means only that the call completed without a captured exception; no
                // response body is examined.
                if (response.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }


                // Every captured failure, whatever its cause, collapses to (BadRequest, false).
                return (HttpStatusCode.BadRequest, false);

            }
            catch (UriFormatException e)
            {
                // Same exception-to-status mapping as GET, with completed always false.
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadRequest, false);
            }
            catch (ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadGateway, false);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.InternalServerError, false);
            }
        }
        #endregion

        #region UPDATE

        /// <summary>
        /// Puts the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        public async Task UpdatePushUser(string id, RegisteredPushUser data)
        {
            // When offline, the update is skipped silently, just like the create.
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                await PUT(id, data, _authToken);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Puts the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, bool completed)> PUT(string id, RegisteredPushUser data, string authToken)
        {
            try
            {
                IPushApi apiResponse = RestService.For<IPushApi>(Config.BaseUri);

                // Mirrors POST: the update call runs inside the policy, and only its outcome
                // decides the result.
                PolicyResult response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.UpdatePushUser(id, data, authToken);
                });

                // A completed call gives (OK, true); a captured failure gives (BadRequest, false).
                if (response.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }


                return (HttpStatusCode.BadRequest, false);

            }
            catch (UriFormatException e)
            {
                // Labels exceptions not captured by the policy the same way as the other verb
                // methods.
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadRequest, false);
            }
            catch (ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadGateway, false);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.InternalServerError, false);
            }
        }
        #endregion

        #region DELETE

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        public async Task DeletePushUser(string id, RegisteredPushUser data)
        {
            // When offline, the delete is skipped silently, with no event and no exception.
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                await DELETE(id, _authToken);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, bool completed)> DELETE(string id, string authToken)
        {
            try
            {
                IPushApi apiResponse = RestService.For<IPushApi>(Config.BaseUri);

                // The delete is addressed only by id and the token; the outcome alone decides
                // success.
                PolicyResult response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.DeletePushUser(id, authToken);
                });

                if (response.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }


                return (HttpStatusCode.BadRequest, false);

            }
            catch (UriFormatException e)
            {
                // Same exception-to-status mapping as the other verb methods.
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadRequest, false);
            }
            catch (ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadGateway, false);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.InternalServerError, false);
            }
        }
        #endregion

        #region PUSH

        /// <summary>
        /// Sends the via one signal.
        /// </summary>
        /// <param name="data">The data.</param>
        public async Task SendViaOneSignal(OneSignalUserNotificationModel data)
        {
            // When offline, no notification request is made and the caller is not told.
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The notification model goes to Config.BaseUri through IPushApi; this class does
                // not contact OneSignal directly.
                await SendViaOneSignalPOST(data, _authToken);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Sends the via one signal post.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="authToken">The authentication token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, bool completed)> SendViaOneSignalPOST(OneSignalUserNotificationModel data, string authToken)
        {
            try
            {
                IPushApi apiResponse = RestService.For<IPushApi>(Config.BaseUri);

                // Runs the send through the policy, so a captured exception shows up as a failed
                // Outcome.
                PolicyResult response = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.SendViaOneSignal(data, authToken);
                });

                // Success reflects only that the send call completed without a captured exception.
                if (response.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }


                return (HttpStatusCode.BadRequest, false);

            }
            catch (UriFormatException e)
            {
                // Same exception-to-status mapping as the other verb methods.
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadRequest, false);
            }
            catch (ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.BadGateway, false);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (HttpStatusCode.InternalServerError, false);
            }
        }
        #endregion
    }
}
