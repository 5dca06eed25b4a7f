/*
 * Fetches feed items for a bkz value and a date range, optionally translated, through a lazily
 * created singleton that reports results as Feed completion events. Setup stores the Base64Encode
 * output of the auth token in a static field that both public methods require. Each public method
 * checks connectivity and the token, then awaits a private helper. The helper builds a Refit
 * IFeedApi client, runs the call under Policy and folds the content or any exception into a
 * status/items tuple, which the method turns into an event. Both public methods raise the same
 * Feed event, so one handler receives translated and untranslated results alike.
 */
using VelreVel.AppBackend.Api.Interfaces;
using VelreVel.AppBackend.Events;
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
    public class FeedApi : ApiBase
    {
        /// <summary>
        /// Lock object guarding the first creation of _instance, so concurrent first accesses
        /// create only one FeedApi.
        /// </summary>
        private static object _syncroot = new object();
        private static FeedApi _instance = null;

        public static FeedApi Instance
        {
            get
            {
                lock (_syncroot)
                {
                    if (_instance == null)
                    {
                        _instance = new FeedApi();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// Separate from CouponApi's token, so FeedApi.Setup must be called itself before GetFeed
        /// or GetFeedTranslated.
        /// </summary>
        private static string _authToken;
        public static void Setup(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
            {
                throw new InvalidOperationException($"A authentication token is required.");
            }

            // Accessing Instance here creates the singleton, which runs SslValidator.Initialize,
            // before the encoded token is stored.
            _authToken = Instance.Base64Encode(authenticationToken);
        }

        private FeedApi() : base()
        {
            SslValidator.Initialize();
        }

        /// <summary>
        /// Every event repeats bkz, dateStart and dateEnd, so subscribers can tell which range a
        /// result belongs to. When offline, no request is made and the event has success false,
        /// "APP CURRENTLY OFFLINE" and the current time.
        /// </summary>
        public async Task GetFeed(string bkz, DateTime dateStart, DateTime dateEnd)
        {
            if (!IsOnline)
            {
                ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, DateTime.Now, false, "APP CURRENTLY OFFLINE"));
                return;
            }

            // Reached only when online, and thrown outside the try, so the exception propagates to
            // the caller instead of going to Sentry.
            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                // Taken before the await, so the event time marks when the request started rather
                // than when it finished.
                var requestedAt = DateTime.Now;
                var response = await FeedGET(_authToken, bkz, dateStart, dateEnd);

                // OK with at least one item gives a success event with the list. OK with none
                // gives success true and "OK - No Content". Otherwise the event is false, for
                // example "InternalServerError - FAILED".
                if (response.Item2 != null && response.Item2.Any() && response.Item1 == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, response.Item2.ToList()));
                }
                else
                {
                    if ((response.Item2 == null || !response.Item2.Any()) &&
                        response.Item1 == HttpStatusCode.OK)
                    {
                        ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, true, $"{response.Item1} - No Content"));
                        return;
                    }

                    ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, false, $"{response.Item1} - FAILED"));
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed after being reported to Sentry, and no event is
                // raised.
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// The returned status is derived rather than read from HTTP: OK when Refit content is
        /// non-null, BadRequest when it is null, and fixed per-exception codes in the catch blocks.
        /// </summary>
        private async Task<(HttpStatusCode, System.Collections.Generic.IEnumerable<VelreVel.AppBackend.Model.FeedItem>)> FeedGET(string authToken, string bkz, DateTime dateStart, DateTime dateEnd)
        {
            try
            {
                // A fresh Refit client is created from Config.BaseUri on each call.
                var apiResponse = RestService.For<IFeedApi>(Config.BaseUri);
                PolicyResult<ApiResponse<System.Collections.Generic.IEnumerable<VelreVel.AppBackend.Model.FeedItem>>> outcome = null;

                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetFeed(authToken, bkz, dateStart, dateEnd);
                });

                // A non-success HTTP response leaves ApiResponse.Content null, so it is reported
                // as BadRequest whatever the real status was.
                if (outcome.Result.Content != null)
                {
                    return (HttpStatusCode.OK, outcome.Result.Content);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e)
            {
                // Each exception is reported to Sentry. UriFormatException maps to BadRequest,
                // ArgumentException to BadGateway and all others to InternalServerError.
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
        /// Has the same flow and outcomes as GetFeed, with langCode forwarded unchanged to
        /// GetTranslatedFeed. The raised event does not record the language, so handlers cannot
        /// tell it apart from an untranslated result.
        /// </summary>
        public async Task GetFeedTranslated(string bkz, DateTime dateStart, DateTime dateEnd, string langCode)
        {
            if (!IsOnline)
            {
                ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, DateTime.Now, false, "APP CURRENTLY OFFLINE"));
                return;
            }

            if (string.IsNullOrEmpty(_authToken))
            {
                throw new InvalidOperationException($"A authentication token is required, please call VersionApi.Setup first.");
            }

            try
            {
                var requestedAt = DateTime.Now;
                var response = await FeedTranslatedGET(_authToken, bkz, dateStart, dateEnd, langCode);

                if (response.Item2 != null && response.Item2.Any() && response.Item1 == HttpStatusCode.OK)
                {
                    ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, response.Item2.ToList()));
                }
                else
                {
                    if ((response.Item2 == null || !response.Item2.Any()) &&
                        response.Item1 == HttpStatusCode.OK)
                    {
                        ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, true, $"{response.Item1} - No Content"));
                        return;
                    }

                    ApiEvents.Instance.Feed.RaiseRequestCompleteEvent(this, new Events.Models.FeedEventArgs(bkz, dateStart, dateEnd, requestedAt, false, $"{response.Item1} - FAILED"));
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Uses the same synthetic status and exception mapping as FeedGET, differing only in the
        /// endpoint called and the added langCode.
        /// </summary>
        private async Task<(HttpStatusCode, System.Collections.Generic.IEnumerable<VelreVel.AppBackend.Model.FeedItem>)> FeedTranslatedGET(string authToken, string bkz, DateTime dateStart, DateTime dateEnd, string langCode)
        {
            try
            {
                var apiResponse = RestService.For<IFeedApi>(Config.BaseUri);
                PolicyResult<ApiResponse<System.Collections.Generic.IEnumerable<VelreVel.AppBackend.Model.FeedItem>>> outcome = null;

                outcome = await Policy.ExecuteAndCaptureAsync(async () =>
                {
                    return await apiResponse.GetTranslatedFeed(authToken, bkz, dateStart, dateEnd, langCode);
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

    }
}
