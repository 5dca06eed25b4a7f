/*
 * Fetches one store's information by its bkz and publishes it to subscribers. GetStoreInformation
 * on the shared instance skips work when offline and otherwise awaits GET. GET runs the GetStore
 * request through a policy on a client built from StoreConfig's info base URL. A non-null result
 * is stored in StoreInformation and StoreInformationReceived is raised. Failures are sent to
 * Sentry and end as a null result.
 */
using RenbeTro.BaseApi.Abstractions;
using Polly;
using Real.StoreInfo.Interfaces;
using Real.StoreInfo.Schemas;
using Refit;
using System.Net;
using System.Threading.Tasks;
using System;

namespace Real.StoreInfo
{
    public class StoreInfoService : BaseComponent
    {
        static object _syncroot = new object();

        private static StoreInfoService _instance;

        public static StoreInfoService Instance
        {
            get
            {
                // The lock makes concurrent first reads create a single instance; the field is
                // never reset afterwards, so the unlocked return is consistent.
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new StoreInfoService();
                    }
                }
                return _instance;
            }
        }

        public StoreInformationJSON StoreInformation { get; set; }

        public EventHandler<EventArgs> StoreInformationReceived;

        private StoreInfoService()
        {
        }

        /// <summary>
        /// Returns void, so callers cannot await it and learn of completion only through the event.
        /// A null result leaves the previous StoreInformation in place and raises nothing.
        /// </summary>
        public async void GetStoreInformation(string bkz)
        {
            try
            {
                if (!IsOnline)
                    return;

                var (status, result) = await GET(bkz);
                if (result != null)
                {
                    this.StoreInformation = result;
                    StoreInformationReceived?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                #region Sentry
                Sentry.SentrySdk.CaptureException(ex);
                #endregion
            }
        }

        async Task<(HttpStatusCode status, StoreInformationJSON result)> GET(string bkz)
        {
            try
            {
                // The client is built on every call from the current InfoBaseUrl, so an
                // OverrideConfig takes effect on the next request.
                var apiResponse = GetRestService<IStoreInformationService>(StoreConfig.Instance.InfoBaseUrl);

                PolicyResult<ApiResponse<StoreInformationJSON>> policyResult = null;

                policyResult = await Policy.ExecuteAndCaptureAsync(async () => {
                    return await apiResponse.GetStore(bkz);
                });

                // Null Content maps to BadRequest whatever the server's real status was. If the
                // policy captured an exception instead of a response, Result is null, so this read
                // throws and the general catch returns InternalServerError.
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
