/*
 * Fetches store records from the backend, either the full list or a single store selected by bkz,
 * and reports each outcome through ApiEvents.Instance.Stores rather than a return value. It
 * follows the same shape as the push client: a lazily created singleton, a static Base64-encoded
 * token that Setup must set before any read, an IsOnline check, and a private fetch. Each fetch
 * wraps a Refit call in Policy.ExecuteAndCaptureAsync and maps the result or an exception to a
 * (status, model) tuple. Listeners tell replies apart by the key in StoreEventArgs: "all" for the
 * list, otherwise the bkz value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    ///     Hold methods for CRUD operations on store resources
    /// </summary>
    public class StoresApi : ApiBase
    {
        /// <summary>
        /// The synchronization root
        /// </summary>
        private static object _syncroot = new object();

        /// <summary>
        ///     Represents the singleton pattern for the stores Api Manager class
        /// </summary>
        private static StoresApi _instance;

        /// <summary>
        /// Static encoded token shared by all callers; it stays null until Setup succeeds.
        /// </summary>
        private static string _authToken;

        /// <summary>
        /// Gets the singleton instance
        /// </summary>
        /// <returns></returns>
        public static StoresApi Instance
        {
            get
            {
                // The lock guards only the lazy creation; the return happens after the lock is
                // released.
                lock (_syncroot)
                    if (_instance == null)
                    {
                        _instance = new StoresApi();
                    }
            
                return _instance;
            }
        }

        /// <summary>
        ///     Initilaizes the api to do CRUD operations on resources
        /// </summary>
        /// <param name="authenticationToken">The authentication token.</param>
        public static void Setup(string authenticationToken)
        {
            // Null or empty input is rejected before the singleton is touched.
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }
            // Accessing Instance here creates the singleton, and so runs SslValidator.Initialize,
            // if no instance exists yet.
            _authToken = Instance.Base64Encode(authenticationToken);
        }
        /// <summary>
        ///     Prevents a default instance of the <see cref="StoresApi" /> class from being created.
        /// </summary>
        private StoresApi()
        {
            // Runs once, when the singleton is first created.
            SslValidator.Initialize();
        }

        #region READ
        /// <summary>
        /// Gets the allstores.
        /// </summary>
        public async Task GetAllStores()
        {
            if (!IsOnline)
            {
                // Offline still produces a completion event, marked failed and keyed "all", so
                // waiting listeners are not left hanging.
                ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs("all", false, "APP CURRENTLY OFFLINE"));
                return;
            }

            // Checked outside the try block, so a missing token is thrown to the caller rather
            // than reported.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var result = await AllStoresGET(_authToken);

                // For example, a returned list of stores gives a success event carrying that list.
                // An empty list from the server gives (OK, []) and a success event with the
                // message "OK - No Content". A null Content gives (BadRequest, null) and a failure
                // event with "BadRequest - FAILED".
                if (result.model != null && result.model.Any() && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs("all", result.model));
                }
                else if ((result.model == null || !result.model.Any()) && result.status == HttpStatusCode.OK)
                {
                    // The true flag marks success even with no data, so listeners should not treat
                    // an empty store list as an error.
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs("all", true, $"{result.status} - No Content"));
                }
                else
                {
                    // Covers every non-OK label, including those from exceptions, for example
                    // "InternalServerError - FAILED".
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs("all", false, $"{result.status} - FAILED"));
                }
            }
            catch (Exception e)
            {
                // Anything escaping AllStoresGET or an event handler is reported and swallowed,
                // and no completion event follows.
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Gets the allstores from the server.
        /// </summary>
        /// <param name="authToken">Authentication token.</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, List<StoreInfoModel> model)> AllStoresGET(string authToken)
        {
            try
            {
                IStores apiResponse = GetRestService<IStores>(Config.BaseUri);

                PolicyResult<ApiResponse<List<StoreInfoModel>>> response = null;

                response = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.GetAllStores(authToken));

                // Any non-null Content counts as OK, even an empty list; the caller separates
                // empty from populated.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
                // Exceptions not captured by the policy are labelled by type: BadRequest for
                // UriFormatException, BadGateway for ArgumentException, InternalServerError
                // otherwise.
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


        /// <summary>
        /// Gets the store bkz.
        /// </summary>
        public async Task GetStore(string bkz)
        {
            if (!IsOnline)
            {
                // The offline reply is keyed by the requested bkz so listeners can match it to
                // their request.
                ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs(bkz, false, "APP CURRENTLY OFFLINE"));
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var result = await StoreGET(_authToken, bkz);

                // A non-null store with OK yields a success event; any other status yields a
                // failure event whose message is built from that status.
                if (result.model != null && result.status == HttpStatusCode.OK)
                {
                    // The single store is wrapped in a one-element list so single and all-store
                    // replies share the same event args shape.
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs(bkz, new List<StoreInfoModel> { result.model }));
                }
                else if (result.model == null && result.status == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs(bkz, true, $"{result.status} - No Content"));
                }
                else
                {
                    // For example, a null Content from StoreGET becomes "BadRequest - FAILED" for
                    // this bkz.
                    ApiEvents.Instance.Stores.RaiseRequestCompleteEvent(this, new StoreEventArgs(bkz, false, $"{result.status} - FAILED"));
                }
            }
            catch (Exception e)
            {
                // Reported and swallowed, so no completion event is raised for this bkz.
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Gets the store bkz from the server.
        /// </summary>
        /// <param name="authToken">Authentication token.</param>
        /// <param name="bkz">Bkz</param>
        /// <returns></returns>
        private async Task<(HttpStatusCode status, StoreInfoModel model)> StoreGET(string authToken, string bkz)
        {
            try
            {
                IStores apiResponse = GetRestService<IStores>(Config.BaseUri);

                PolicyResult<ApiResponse<StoreInfoModel>> response = null;

                response = await Policy.ExecuteAndCaptureAsync(async () => await apiResponse.GetStoreByBkz(authToken, bkz));

                // As in AllStoresGET, the status is assigned from whether Content is null, not
                // read from the server's response.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
                // Same exception-to-status mapping as AllStoresGET, with a null model.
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
    }
}
