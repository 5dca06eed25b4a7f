/*
 * Wraps the coupon REST endpoints behind a lazily created singleton and reports results through
 * ApiEvents instead of return values. Setup stores the auth token in a static field, and it must
 * run before any request method, which otherwise throws when online. Each public method checks
 * connectivity and the token, and passes a non-empty app user id through Base64Encode. It then
 * awaits a private POST helper that builds a Refit ICouponApi client, runs the call under Policy
 * and folds the response or any exception into a status/payload tuple. GetCoupons and HasCoupons
 * turn that tuple into completion events; the view and activation calls discard it.
 */
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Events;
using VelreVel.AppBackend.Model;
using VelreVel.AppBackend.Resources;
using VelreVel.AppBackend.Security;
using Polly;
using Refit;
using Sentry;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VelreVel.AppBackend.Api
{
    public class CouponApi : ApiBase
    {
        /// <summary>
        /// Lock object guarding the first creation of _instance, so concurrent callers of Instance
        /// all share one CouponApi.
        /// </summary>
        private static object _syncroot = new object();
        private static CouponApi _instance = null;

        /// <summary>
        /// The first access, including the one made inside Setup, runs the private constructor and
        /// therefore SslValidator.Initialize.
        /// </summary>
        public static CouponApi Instance
        {
            get
            {
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new CouponApi();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Static and private to this class, so it is shared by every coupon request; FeedApi keeps
        /// its own separate token and needs its own Setup call.
        /// </summary>
        private static string _authToken;
        /// <summary>
        /// A null or empty token is rejected before anything is stored; a later call replaces the
        /// token for all subsequent requests.
        /// </summary>
        public static void Setup(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException($"A authentication token is required.");
            }

            // The stored value is the Base64Encode output, not the raw token, and every helper
            // sends it unchanged.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private CouponApi() : base()
        {
            SslValidator.Initialize();
        }

        /// <summary>
        /// The result arrives only through the Coupon request-complete event, because the Task
        /// carries no value. When offline, nothing is sent and the event has success false, "APP
        /// CURRENTLY OFFLINE" and the current time.
        /// </summary>
        public async Task GetCoupons(string appUserId, string langCode)
        {
            if (!IsOnline)
            {
                ApiEvents.Instance.Coupon.RaiseRequestCompleteEvent(this, new Events.Models.CouponDetailsEventArgs(DateTime.Now, false, "APP CURRENTLY OFFLINE"));
                return;
            }

            // Checked after the offline test and outside the try, so a missing token reaches the
            // caller as an exception only when the app is online.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // Captured once and used as both the request Timestamp and the event time, so a
                // subscriber can match the event to its request.
                var requestedAt = DateTime.Now;
                string hashedAppUserId = null;

                // A null or empty user id is sent as null rather than encoded.
                if (!string.IsNullOrEmpty(appUserId))
                {
                    hashedAppUserId = Base64Encode(appUserId);
                }

                var response = await CouponsPOST(_authToken, langCode, new AppUserBasedRequest
                {
                    AppUserId = hashedAppUserId,
                    Timestamp = requestedAt
                });

                // There are three outcomes. OK with at least one coupon raises success with a
                // materialised list. OK with a null or empty collection raises success true with
                // "OK - No Content". Any other status raises false, for example "BadRequest -
                // FAILED".
                if (response.Item2 != null && response.Item2.Any() && response.Item1 == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Coupon.RaiseRequestCompleteEvent(this, new Events.Models.CouponDetailsEventArgs(requestedAt, response.Item2.ToList()));
                }
                else
                {
                    if ((response.Item2 == null || !response.Item2.Any()) &&
                        response.Item1 == HttpStatusCode.OK)
                    {
                        ApiEvents.Instance.Coupon.RaiseRequestCompleteEvent(this, new Events.Models.CouponDetailsEventArgs(requestedAt, true, $"{response.Item1} - No Content"));
                        return;
                    }

                    ApiEvents.Instance.Coupon.RaiseRequestCompleteEvent(this, new Events.Models.CouponDetailsEventArgs(requestedAt, false, $"{response.Item1} - FAILED"));
                }
            }
            catch (Exception e)
            {
                // Any exception reaching here is reported to Sentry and swallowed, and no
                // completion event is raised for it.
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// The status in the tuple is not read from the HTTP response. OK means Refit produced
        /// non-null content, BadRequest means it did not, and each catch block picks a fixed code
        /// for its exception type.
        /// </summary>
        private async Task<(HttpStatusCode, System.Collections.Generic.IEnumerable<CouponDetails>)> CouponsPOST(string authToken, string langCode, AppUserBasedRequest body)
        {
            try
            {
                // A new Refit client is built from Config.BaseUri on every call.
                var apiResponse = RestService.For<ICouponApi>(Config.BaseUri);
                PolicyResult<ApiResponse<System.Collections.Generic.IEnumerable<CouponDetails>>> outcome = null;

                // ExecuteAndCaptureAsync runs the call under the shared Policy and hands back a
                // PolicyResult instead of rethrowing what the policy handles.
                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetCoupons(authToken, langCode, body);
                });

                // Refit's ApiResponse leaves Content null for a non-success response, so any
                // server error status collapses to BadRequest here.
                if (outcome.Result.Content != null)
                {
                    return (HttpStatusCode.OK, outcome.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
                // Each exception is sent to Sentry first. UriFormatException maps to BadRequest,
                // ArgumentException to BadGateway and anything else to InternalServerError.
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
        /// Follows the same flow as GetCoupons, but uses the Available event and sends no language
        /// code. It receives a single CouponsAvailableResponse, so there is no emptiness check.
        /// </summary>
        public async Task HasCoupons(string appUserId)
        {
            if (!IsOnline)
            {
                ApiEvents.Instance.Coupon.RaiseAvailableRequestCompleteEvent(this, new Events.Models.CouponsAvailableEventArgs(DateTime.Now, false, "APP CURRENTLY OFFLINE"));
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var requestedAt = DateTime.Now;
                string hashedAppUserId = null;

                if (!string.IsNullOrEmpty(appUserId))
                {
                    hashedAppUserId = Base64Encode(appUserId);
                }

                var response = await HasCouponsPOST(_authToken, new AppUserBasedRequest
                {
                    AppUserId = hashedAppUserId,
                    Timestamp = requestedAt
                });

                // OK with a response object raises success with that object. OK without one raises
                // success true with "OK - No Content". Any other status raises false with
                // "<status> - FAILED".
                if (response.Item2 != null &&
                    response.Item1 == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Coupon.RaiseAvailableRequestCompleteEvent(this, new Events.Models.CouponsAvailableEventArgs(requestedAt, response.Item2));
                }
                else
                {
                    if (response.Item2 == null && response.Item1 == HttpStatusCode.OK)
                    {
                        ApiEvents.Instance.Coupon.RaiseAvailableRequestCompleteEvent(this, new Events.Models.CouponsAvailableEventArgs(requestedAt, true, $"{response.Item1} - No Content"));
                        return;
                    }

                    ApiEvents.Instance.Coupon.RaiseAvailableRequestCompleteEvent(this, new Events.Models.CouponsAvailableEventArgs(requestedAt, false, $"{response.Item1} - FAILED"));
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Uses the same synthetic status mapping as CouponsPOST, applied to the available-coupons
        /// call.
        /// </summary>
        private async Task<(HttpStatusCode, CouponsAvailableResponse)> HasCouponsPOST(string authToken, AppUserBasedRequest body)
        {
            try
            {
                var apiResponse = RestService.For<ICouponApi>(Config.BaseUri);
                PolicyResult<ApiResponse<CouponsAvailableResponse>> outcome = null;

                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetAvailableCoupons(authToken, body);
                });

                if (outcome.Result.Content != null)
                {
                    return (HttpStatusCode.OK, outcome.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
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
        /// When offline it returns silently without an event. The helper's result tuple is
        /// discarded, so callers get no signal of success or failure.
        /// </summary>
        public async Task SendCouponViewEvent(string appUserId, string couponId)
        {
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // The view time is taken on the client and sent as the event Timestamp.
                var time = DateTime.Now;
                string hashedAppUserId = null;

                if (!string.IsNullOrEmpty(appUserId))
                {
                    hashedAppUserId = Base64Encode(appUserId);
                }

                await SendCouponViewEventPOST(_authToken, new CouponViewEvent
                {
                    AppUserId = hashedAppUserId,
                    CouponId = couponId,
                    Timestamp = time
                });
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Uses the non-generic PolicyResult because the Refit call returns no content, so success
        /// is judged only from the policy Outcome.
        /// </summary>
        private async Task<(HttpStatusCode, bool)> SendCouponViewEventPOST(string authToken, CouponViewEvent data)
        {
            try
            {
                var apiResponse = RestService.For<ICouponApi>(Config.BaseUri);
                PolicyResult outcome = null;

                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.SendCouponViewEvent(authToken, data);
                });

                // Successful means the call finished without the policy capturing an exception; a
                // captured failure yields (BadRequest, false).
                if (outcome.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }

                return (HttpStatusCode.BadRequest, false);
            }
            catch (UriFormatException e)
            {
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

        /// <summary>
        /// Like SendCouponViewEvent, it returns silently when offline and discards the helper's
        /// result; unlike it, the request carries no timestamp.
        /// </summary>
        public async Task ActivateCoupon(string appUserId, string campaignId)
        {
            if (!IsOnline)
            {
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                string hashedAppUserId = null;

                if (!string.IsNullOrEmpty(appUserId))
                {
                    hashedAppUserId = Base64Encode(appUserId);
                }

                await ActivateCouponPOST(_authToken, new CouponActivationRequest
                {
                    AppUserId = hashedAppUserId,
                    CouponCampaign = campaignId
                });
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Mirrors SendCouponViewEventPOST for the activation endpoint, with the same outcome and
        /// exception mappings.
        /// </summary>
        private async Task<(HttpStatusCode, bool)> ActivateCouponPOST(string authToken, CouponActivationRequest data)
        {
            try
            {
                var apiResponse = RestService.For<ICouponApi>(Config.BaseUri);
                PolicyResult outcome = null;

                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    await apiResponse.Activatecoupon(authToken, data);
                });

                if (outcome.Outcome == OutcomeType.Successful)
                {
                    return (HttpStatusCode.OK, true);
                }

                return (HttpStatusCode.BadRequest, false);
            }
            catch (UriFormatException e)
            {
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
    }
}
