/*
 * Fetches offers, offer categories and offers for one category from the backend through a Refit
 * client, with one shared instance reached through Instance. Setup must store a token before any
 * public method runs while online, or that method throws InvalidOperationException. Each public
 * method checks connectivity and the token, then calls a private GET helper that returns a
 * (status, content) pair, and hands the content back only when it is non-null and labelled OK.
 * Offline calls, empty replies and caught exceptions all yield a new schema object with Stat set
 * to "failed", never null, and exceptions are reported to Sentry.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using RenbeTro.BaseApi.Abstractions;
using QualaLia.Schemas.Offers;
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Refit;
using Sentry;
using QualaLia.Schemas.Offers.Categories;

namespace VelreVel.AppBackend.Api
{
    public class OffersApi : BaseComponent
    {
        /// <summary>
        /// Null until the first read of Instance. It is assigned only inside the lock below.
        /// </summary>
        private static OffersApi _instance = null;
        private static object _syncroot = new object();
        /// <summary>
        /// Null until Setup succeeds. It holds the Base64 form of the token and is shared by every
        /// caller of every method here.
        /// </summary>
        private static string _authToken;

        public static OffersApi Instance
        {
            get
            {
                // The lock stops two threads that read Instance at the same time from each
                // building an instance and running the constructor twice.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new OffersApi();
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// A null or empty token is rejected. A valid one is stored Base64-encoded in a static
        /// field shared by all callers.
        /// </summary>
        public static void Setup(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException("A authentication token is required.");
            }

            // Reading Instance here builds the singleton, so the constructor runs before the token
            // is stored. A second Setup call overwrites the token for all callers.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private OffersApi()
        {
            // The constructor is private and called only from Instance, so with the lock this runs
            // once per process.
            SslValidator.Initialize();
        }

        /// <summary>
        /// A call to the backend to get all offers
        /// </summary>
        public async Task<OffersSchema> GetOffers(string bkz, int page, string langCode)
        {
            // When offline, no request is made and nothing goes to Sentry. The method falls
            // straight through to the "failed" result.
            if (IsOnline)
            {
                // This check is outside the try, so a missing token reaches the caller instead of
                // being turned into a "failed" result.
                if (string.IsNullOrEmpty(_authToken))
                {
                    throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
                }

                try
                {
                    var result = await OffersGET(_authToken, bkz, page, langCode);

                    // OffersGET labels the result OK exactly when it has content, so these two
                    // checks pass or fail together. Every other outcome drops to the "failed"
                    // return.
                    if (result.Response != null)
                    {
                        if (result.statusCode == HttpStatusCode.OK)
                        {
                            return result.Response;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // OffersGET already catches its own exceptions, so callers never see request
                    // errors here. They only see the "failed" schema.
                    SentrySdk.CaptureException(ex);
                }
            }

            // Callers must check Stat to detect failure. For example, offline, a null body and an
            // InternalServerError label from OffersGET all produce this same object.
            return new OffersSchema() {Stat = "failed"}; 
        }

        private async Task<(HttpStatusCode statusCode, OffersSchema Response)> OffersGET(string authToken, string bkz, int page, string langCode)
        {
            (HttpStatusCode statusCode, OffersSchema response) result = default;

            try
            {
                // The Refit client is built with RestService.For directly, not GetRestService as
                // in the other services, and a new one is created on every call.
                var apiResponse = RestService.For<IOffersApi>(Config.BaseUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));

                // Exceptions inside the delegate are captured, not thrown. On failure Result is
                // default, so the .Content check below throws and ends in the general catch.
                var policyResult = await Policy
                   .ExecuteAndCaptureAsync(async () => await apiResponse.GetOffers(authToken, bkz, page, langCode));

                // Example: a network error inside GetOffers gives a Failure outcome with a null
                // Result. Reading Content then throws NullReferenceException, which the last catch
                // maps to (InternalServerError, null).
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
                // The status codes set in these catches are local labels chosen by exception type
                // and are never read from a server reply.
                result = (HttpStatusCode.BadRequest, null);
            }
            catch (ArgumentException ex)
            {
                // ArgumentNullException derives from ArgumentException, so it is also labelled
                // BadGateway here. UriFormatException is not an ArgumentException, so the catch
                // above handles it separately.
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.BadGateway, null);
            }
            catch (Exception ex)
            {
                // This catch must stay last. If it came first, it would take the exceptions meant
                // for the two specific catches above.
                SentrySdk.CaptureException(ex);
                result = (HttpStatusCode.InternalServerError, null);
            }

            // Every path through the try and catches assigns result, so the default value set at
            // the start is never returned.
            return result;
        }

        /// <summary>
        /// A call to the backend to get categories
        /// </summary>
        public async Task<CategorySchemaModel> GetCategories(OfferCategoryType type, string bkz, string langCode)
        {
            if (IsOnline)
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
                }

                try
                {
                    // The empty initial value is always overwritten by one of the two branches
                    // below.
                    string param = "";

                    // Only food maps to "food"; every other category type, including any added
                    // later, is sent as "nonfood".
                    if (type == OfferCategoryType.Food)
                    {
                        param = "food";
                    }
                    else
                    {
                        param = "nonfood";
                    }

                    // The food or nonfood string is passed as the type argument. CategoriesGET
                    // forwards it to the interface ahead of bkz.
                    var result = await CategoriesGET(_authToken, bkz, param, langCode);

                    if (result.Response != null)
                    {
                        if (result.statusCode == HttpStatusCode.OK)
                        {
                            return result.Response;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }
            // This gives the same "failed" contract as GetOffers. Offline calls, a missing body
            // and caught exceptions cannot be told apart by the caller.
            return new CategorySchemaModel() { Stat = "failed" };
        }

        private async Task<(HttpStatusCode statusCode, CategorySchemaModel Response)> CategoriesGET(string authToken, string bkz, string type, string langCode)
        {
            (HttpStatusCode statusCode, CategorySchemaModel response) result = default;

            try
            {
                // This builds the same kind of client as OffersGET, with Newtonsoft JSON
                // serialization and a fresh instance on each call.
                var apiResponse = RestService.For<IOffersApi>(Config.BaseUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));

                var policyResult = await Policy
                   .ExecuteAndCaptureAsync(async () => await apiResponse.GetCategories(authToken, type, bkz, langCode));

                // A null Content means the call succeeded with no body, and it is labelled
                // BadRequest. A failed call throws on this line instead and ends in the general
                // catch.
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

        /// <summary>
        /// A call to the backend to get all offers by selected category
        /// </summary>
        public async Task<OffersSchema> GetOffersByCategory(string categoryId, string bkz, string langCode)
        {
            if (IsOnline)
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    throw new InvalidOperationException("A authentication token is required, please call VersionApi.Setup first.");
                }

                try
                {
                    // bkz comes before categoryId here. This order differs from the public
                    // signature and from the interface call below.
                    var result = await OffersByCategoryGET(_authToken, bkz, categoryId, langCode);

                    if (result.Response != null)
                    {
                        if (result.statusCode == HttpStatusCode.OK)
                        {
                            return result.Response;
                        }
                    }
                }
                catch (Exception ex)
                {
                    SentrySdk.CaptureException(ex);
                }
            }

            // This is the same fallback as the other public methods. An empty category reply and a
            // failed request both reach this line.
            return new OffersSchema() { Stat = "failed" };
        }

        private async Task<(HttpStatusCode statusCode, OffersSchema Response)> OffersByCategoryGET(string authToken, string bkz, string categoryId, string langCode)
        {
            (HttpStatusCode statusCode, OffersSchema response) result = default;

            try
            {
                var apiResponse = RestService.For<IOffersApi>(Config.BaseUri, new RefitSettings(new NewtonsoftJsonContentSerializer()));

                var policyResult = await Policy
                   .ExecuteAndCaptureAsync(async () => await apiResponse.GetOffersByCategory(authToken, categoryId, bkz, langCode));

                if (policyResult.Result.Content != null)
                {

                    result = (HttpStatusCode.OK, policyResult.Result.Content);

                }
                else
                {
                    // Reached when the request succeeded but returned no body. GetOffersByCategory
                    // then ignores the label and returns its "failed" schema.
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
