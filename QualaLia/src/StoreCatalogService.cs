/*
 * Fetches a store's leaflet set from CatalogConfig.Instance.CatalogBaseUrl, either for the current
 * week or for a given week and year. The result is handed on through shared state rather than a
 * return value. Each public method awaits a private GET helper that returns a (status, schema)
 * tuple, stores a non-null schema in Catalog and then raises StoreCatalogReceived. Listeners such
 * as CatalogService subscribe before calling and read Catalog inside their handler, so the order
 * of setting Catalog and then raising the event matters.
 */
using QualaLia.Interfaces;
using RenbeTro.BaseApi.Abstractions;
using System;
using System.Net;
using System.Threading.Tasks;
using Polly;
using Refit;
using Newtonsoft.Json;
using QualaLia.Schemas.Catalog;
using Sentry;

namespace QualaLia
{
    /// <summary>
    /// Fetches a store's leaflet set for the current or a given week and publishes it through
    /// Catalog and StoreCatalogReceived.
    /// </summary>
    public class StoreCatalogService : BaseComponent
    {
        #region Singleton
        private static object _syncroot = new object(); // for Thread Safe Singleton
        private static StoreCatalogService _instance;
        /// <summary>
        /// Same lazy, lock-guarded singleton as the other services; the lock covers only creation,
        /// and the Catalog of the returned instance is shared by every caller.
        /// </summary>
        public static StoreCatalogService Instance {
            get {
                lock (_syncroot) {
                    if (_instance == null) {
                        _instance = new StoreCatalogService();
                    }
                }
                return _instance;
            }
        }
        #endregion


        #region Events && handles
        // informes about a stores catalog change
        public EventHandler<EventArgs> StoreCatalogReceived;
        #endregion


        #region Public Properties
        /// <summary>
        /// Public setter and no reset: a failed or offline request leaves the previous leaflet set
        /// in place, and any code can replace it.
        /// </summary>
        public StoreCatalogSchema Catalog { get; set; }


        #endregion


        #region Constructor
        private StoreCatalogService() {
        }
        #endregion

        #region public methods
        /// <summary>
        /// async void, so callers cannot await it and learn of completion only through
        /// StoreCatalogReceived; exceptions are reported here instead of propagating.
        /// </summary>
        public async void GetStoreCatalog(string bkz) {
            try {
                // Offline or an empty response returns silently without raising the event, so
                // listeners waiting for it never hear back.
                if (IsOnline == false) { return; }
                var tupleCatalog = await GET(bkz);
                if (tupleCatalog.Item2 != null) {
                    // Catalog is set before the event so handlers read the new data; it is shared,
                    // so overlapping requests can overwrite each other.
                    Catalog = tupleCatalog.Item2;
                    StoreCatalogReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
        }
        /// <summary>
        /// Same flow and the same silent offline and empty cases as GetStoreCatalog, differing only
        /// in the request sent; CatalogService picks this method when the asked-for year and week
        /// differ from its own current ones.
        /// </summary>
        public async void GetStoreCatalogForWeek(string bkz, int year, int weekOfYear) {
            try {
                if (IsOnline == false) { return; }
                var tupleCatalog = await GETforWeek(bkz, year, weekOfYear);
                if (tupleCatalog.Item2 != null) {
                    Catalog = tupleCatalog.Item2;
                    StoreCatalogReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
        }
        #endregion
        #region private methods
        private async Task<(HttpStatusCode, StoreCatalogSchema)> GET(string bkz) {
            try {
                // Uses CatalogBaseUrl, not the offers URL; the result mapping mirrors the offers
                // helpers: OK with a body, BadRequest without, and exception-typed codes after a
                // Sentry report.
                IStoreCatalogService apiResponse = GetRestService<IStoreCatalogService>(CatalogConfig.Instance.CatalogBaseUrl);
                var response = await Policy
                        .ExecuteAndCaptureAsync(async () =>
                        {
                            return await apiResponse.Get(bkz);
                        });
                if (response.Result.Content != null) {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else {
                    return (HttpStatusCode.BadRequest, null);
                }

            }
            catch (UriFormatException ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }

        private async Task<(HttpStatusCode, StoreCatalogSchema)> GETforWeek(string bkz, int year, int weekOfYear) {
            try {
                IStoreCatalogService apiResponse = GetRestService<IStoreCatalogService>(CatalogConfig.Instance.CatalogBaseUrl);
                // week first, separated by -
                var week = $"{weekOfYear}-{year}";
                var response = await Policy
                        .ExecuteAndCaptureAsync(async () =>
                        {
                            return await apiResponse.GetForWeek(bkz, week);
                        });
                if (response.Result.Content != null) {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else {
                    return (HttpStatusCode.BadRequest, null);
                }

            }
            catch (UriFormatException ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
                return (HttpStatusCode.InternalServerError, null);
            }
        }
        #endregion
    }
}
