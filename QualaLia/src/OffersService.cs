/*
 * Fetches a store's offers for one leaflet page, offers for one category, and the food or non-food
 * category list, using a REST client built from CatalogConfig.Instance.OffersBaseUrl. Each public
 * method returns null when IsOnline is false. Otherwise it awaits a private GET helper and passes
 * on only the schema half of that helper's (status, schema) tuple, so callers see null for
 * offline, an empty body and any caught failure alike. The private helpers ask for a client on
 * every call and run the request through Polly's ExecuteAndCaptureAsync. They turn exceptions into
 * a Sentry report plus a status code chosen by exception type.
 */
using QualaLia.Interfaces;
using RenbeTro.BaseApi.Abstractions;
using System;
using System.Net;
using System.Threading.Tasks;
using Polly;
using Refit;
using QualaLia.Schemas.Offers;
using Sentry;
using QualaLia.Schemas.Offers.Categories;

namespace QualaLia
{
    /// <summary>
    /// Fetches offers by page or category and the food or non-food categories from the offers base
    /// URL; all public methods return null when offline or on any failure.
    /// </summary>
    public class OffersService : BaseComponent
    {
        #region Singleton
        private static object _syncroot = new object(); // for Thread Safe Singleton

        private static OffersService _instance;
        /// <summary>
        /// The lock is taken on every read, so the instance is created at most once even when
        /// several threads ask at the same time; the private constructor leaves creation to this
        /// getter alone.
        /// </summary>
        public static OffersService Instance {
            get {
                lock (_syncroot) {
                    if (_instance == null) {
                        _instance = new OffersService();
                    }
                }
                return _instance;
            }
        }
        #endregion
        #region Constructor
        private OffersService() {
        }
        #endregion


        #region get the Angebote (retgular offers by shop)
        /// <summary>
        /// Page is one-based, matching PageModel.PageNumber.
        /// </summary>
        public async Task<OffersSchema> GetOffersForPage(string bkz, int page) {
            try {
                if (IsOnline == false) { return null; }
                // The tuple's status code is dropped here; a null Item2 falls through to the
                // shared return null below, the same result as being offline.
                var taskRes = await GETStoreOffersPage(bkz, page);
                if (taskRes.Item2 != null) {
                    return taskRes.Item2;
                }

            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
            return null;
        }
        public async Task<OffersSchema> GetOffersForCategory(string categoryId, string regionVr, string bkz) {
            try {
                if (IsOnline == false) { return null; }
                // Arguments arrive here as categoryId, regionVr, bkz, but the helper takes bkz
                // first and then calls GetByCategory in the original order again, so a change to
                // any of these signatures must keep the three strings aligned.
                var taskRes = await GETStoreOffersCategory(bkz, categoryId, regionVr);
                if (taskRes.Item2 != null) {
                    return taskRes.Item2;
                }

            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
            return null;
        }
        #endregion
        #region get offer categories

        /// <summary>
        /// Only Food and NonFood map to a kind; any other value sends an empty kind string.
        /// </summary>
        public async Task<CategorySchema> GetOfferCategoires(OfferCategoryType type, string bkz) {
            try {
                if (IsOnline == false) { return null; }
                // The enum-to-string mapping happens inside GETCategories, so a type that is
                // neither Food nor NonFood still reaches the server rather than failing here.
                var taskRes = await GETCategories(bkz, type);
                if (taskRes.Item2 != null) {
                    return taskRes.Item2;
                }

            }
            catch (Exception ex) {
                SentrySdk.CaptureException(ex);
            }
            return null;
        }
        #endregion



        #region private methods
        /// <summary>
        /// The status code in the tuple is derived locally from the exception type or a null body,
        /// not taken from the HTTP response.
        /// </summary>
        private async Task<(HttpStatusCode, OffersSchema)> GETStoreOffersPage(string bkz, int page) {
            try {
                // The one-based page number goes into OfferFilter, and its ToString() is what
                // GetByPage receives as the filter argument.
                var filters = new OfferFilter(page);
                // GetRestService is called on every request with the current OffersBaseUrl, so the
                // base URL is read anew each time rather than cached in this class.
                IOffersService apiResponse = GetRestService<IOffersService>(CatalogConfig.Instance.OffersBaseUrl);
                // ExecuteAndCaptureAsync keeps exceptions from the call inside the result, so the
                // catch blocks below see mainly failures from setup or from reading the captured
                // result.
                var response = await Policy
                        .ExecuteAndCaptureAsync(async () =>
                        {
                            return await apiResponse.GetByPage(bkz, filters.ToString());
                        });
                // Content null, including a captured failure with no result, maps to BadRequest.
                if (response.Result.Content != null) {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                else {
                    return (HttpStatusCode.BadRequest, null);
                }
            }
            catch (UriFormatException ex) {
                // Each catch reports to Sentry and returns a fixed code by exception type:
                // UriFormatException gives BadRequest, ArgumentException gives BadGateway and any
                // other exception gives InternalServerError; the schema half is null in all three.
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
        private async Task<(HttpStatusCode, OffersSchema)> GETStoreOffersCategory(string bkz, string categoryId, string regionVr) {
            try {
                IOffersService apiResponse = GetRestService<IOffersService>(CatalogConfig.Instance.OffersBaseUrl);
                var response = await Policy
                    .ExecuteAndCaptureAsync(async () =>
                    {
                        // GetByCategory takes categoryId, regionVr, bkz, which is the public
                        // method's order and not this helper's.
                        return await apiResponse.GetByCategory(categoryId, regionVr, bkz);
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

        private async Task<(HttpStatusCode, CategorySchema)> GETCategories(string bkz, OfferCategoryType type) {
            try {
                var kind = "";
                // Food maps to "food" and NonFood to "nonfood", lowercase with no separator; the
                // chosen string is passed as the first argument of GetOfferCategories.
                if (type == OfferCategoryType.Food) {
                    kind = "food";
                }
                else if (type == OfferCategoryType.NonFood) {
                    kind = "nonfood";
                }

                IOffersService apiResponse = GetRestService<IOffersService>(CatalogConfig.Instance.OffersBaseUrl);
                var response = await Policy
                    .ExecuteAndCaptureAsync(async () =>
                    {
                        return await apiResponse.GetOfferCategories(kind, bkz);
                    });
                // Same outcome mapping as the offers helpers: a body gives OK with the schema,
                // otherwise BadRequest with null.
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
