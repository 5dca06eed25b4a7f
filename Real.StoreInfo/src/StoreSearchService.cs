/*
 * Searches stores through a web service and publishes the latest result set. The shared instance
 * offers three entry points: all stores, stores near a postal code, and stores near coordinates.
 * The postal-code path geocodes first and then hands off to the coordinate path. Each path calls a
 * private request method built on StoreConfig's search base URL, writes any non-null result into
 * SearchResult and raises SearchResultsReceived. Failures are sent to Sentry and raise no event.
 */
using RenbeTro.BaseApi.Abstractions;
using Polly;
using Real.StoreInfo.Interfaces;
using Real.StoreInfo.Schemas.Search;
using Refit;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Real.StoreInfo
{
    public class StoreSearchService : BaseComponent
    {
        static object _syncroot = new object();

        private static StoreSearchService _instance;
        
        public static StoreSearchService Instance
        {
            get
            {
                // The lock makes concurrent first reads create one instance; the field is never
                // cleared, so returning outside the lock is consistent.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new StoreSearchService();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Shared by all three searches. Whichever finishes last overwrites it, and the event does
        /// not tell subscribers which search produced it.
        /// </summary>
        public StoreFinderResult SearchResult { get; set; }

        public EventHandler<EventArgs> SearchResultsReceived;

        private StoreSearchService()
        {
        }

        /// <summary>
        /// Async void, so it is not awaitable; offline or failed calls simply raise no event.
        /// </summary>
        public async void GetAllStores()
        {
            try
            {
                if (!IsOnline)
                    return;

                var (status, result) = await GET();
                if (result != null)
                {
                    this.SearchResult = result;
                    SearchResultsReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch(Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
            }
        }

        public async void GetStoresNearby(string postalcode, int radius)
        {
            try
            {
                if (!IsOnline)
                    return;

                // The country suffix is appended to every query. For example, postal code 12345
                // becomes "12345, Germany", and a null code gives ", Germany".
                var locations = await Geocoding.GetLocationsAsync(postalcode + ", Germany");
                // Only the first geocoded location is used; an empty result ends the search
                // without an event.
                if (locations != null && locations.Count()>0)
                {
                    var loc = locations.First();
                    // Not awaited because the overload is async void. This method returns before
                    // the search finishes, and that overload catches its own errors.
                    GetStoresNearby(loc.Latitude, loc.Longitude, radius);
                }
            }
            catch(Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
            }
        }

        /// <summary>
        /// Latitude, longitude and radius are passed to the request unchecked.
        /// </summary>
        public async void GetStoresNearby(double latitude, double longitude, int radius)
        {
            try
            {
                if (!IsOnline)
                    return;

                var (status, result) = await GETbyLocation(latitude, longitude, radius);
                if (result != null)
                {
                    this.SearchResult = result;
                    SearchResultsReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
            }
        }

        //===================================================================================================================
        // REST Webservice methods
        //===================================================================================================================

        async Task<(HttpStatusCode status, StoreFinderResult result)> GET()
        {
            try
            {
                // The client is rebuilt each call from the current SearchBaseUrl, so an
                // OverrideConfig applies to the next request.
                var apiResponse = GetRestService<IStoreSearchService>(StoreConfig.Instance.SearchBaseUrl);

                PolicyResult<ApiResponse<StoreFinderResult>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () => {
                    return await apiResponse.GetAllStores();
                });

                // A response without deserialized Content maps to BadRequest regardless of its
                // real status. A captured policy failure leaves Result null, so this line throws
                // into the general catch, which returns InternalServerError.
                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ex)
            {
                #region Sentry
                // UriFormatException maps to BadRequest and ArgumentException to BadGateway, and
                // anything else to InternalServerError. The general Exception catch must stay last
                // or the specific clauses will not compile.
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        /// <summary>
        /// Same request-and-mapping flow as GET, but it passes the coordinates and radius to the
        /// nearby-stores endpoint.
        /// </summary>
        async Task<(HttpStatusCode status, StoreFinderResult result)> GETbyLocation(double latitude, double longitude, int radius)
        {
            try
            {
                var apiResponse = GetRestService<IStoreSearchService>(StoreConfig.Instance.SearchBaseUrl);

                PolicyResult<ApiResponse<StoreFinderResult>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () => {
                    return await apiResponse.GetStoresNearby(latitude, longitude, radius); 
                });

                if (policyResult.Result.Content != null)
                {
                    return (HttpStatusCode.OK, policyResult.Result.Content);
                }
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
                return (HttpStatusCode.InternalServerError, null);
            }
        }
    }
}
