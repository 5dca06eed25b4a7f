/*
 * Wraps REST calls for a PAYBACK account (balance, structure, cache deletion, disconnect, consents
 * and token status) and reports each outcome through events rather than return values. Each public
 * async void method checks base.IsOnline, awaits a private wrapper, and then raises a Received,
 * Success or Fail event on PaybackEvents. Each wrapper builds an IEndpoints client from BaseUrl
 * and sends the access token with a basic-auth header built from the Services credentials through
 * Policy.ExecuteAndCaptureAsync. It then folds the response into a (status, body) tuple. A 401 in
 * any wrapper raises the shared unauthorized event before returning, and every caught exception
 * goes to Sentry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using RenbeTro.BaseApi.Abstractions;
using Polly;
using Real.PAYBACK.Integration.Events;
using Real.PAYBACK.Integration.Interfaces;
using Real.PAYBACK.Integration.Resources;
using Sentry;

namespace Real.PAYBACK.Integration.Components
{
    /// <summary>
    /// The only state kept between calls is BaseUrl; every request builds its own client and auth
    /// header, so nothing from one call is reused by the next.
    /// </summary>
    public class EndpointComponent : BaseComponent
    {
        /// <summary>
        /// Read again by every wrapper when it starts, so changing it affects only requests begun
        /// afterwards.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// Get account balance by access token.
        /// </summary>
        public async void GetAccountBalance(string accessToken)
        {
            // Because the method is async void, callers cannot await it or observe its exceptions;
            // results arrive only through PaybackEvents, and anything thrown here is sent to
            // Sentry and swallowed.
            try
            {
                // When offline, the Fail event is raised at once with empty args and no request is
                // sent.
                if (!base.IsOnline) { PaybackEvents.RaisePaybackAccountBalanceFail(this, new ObjectEventArgs()); return; }
                var response = await AccountBalanceGET(accessToken);
                // Success is judged by a non-null body, not by the status code; the balance object
                // travels in the event args. After a 401 the wrapper has already raised the
                // unauthorized event, so listeners see that event followed by this Fail.
                if (response.Item2 != null) { PaybackEvents.RaisePaybackAccountBalanceReceived(this, new ObjectEventArgs(response.Item2)); return; }
                PaybackEvents.RaisePaybackAccountBalanceFail(this, new ObjectEventArgs());
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for GET requests.
        /// </summary>
        private async Task<(HttpStatusCode, Schemas.PaybackAccountBalance)> AccountBalanceGET(string accessToken)
        {
            // The catches below map UriFormatException (for example, a malformed BaseUrl) to
            // BadRequest, ArgumentException to BadGateway and any other exception to
            // InternalServerError, with a null body in each case. UriFormatException derives from
            // FormatException, not ArgumentException, so the catch order does not hide it.
            try
            {
                // A new client is created for every call, using whatever BaseUrl holds at this
                // moment.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<Schemas.PaybackAccountBalance>> response = null;
                // ExecuteAndCaptureAsync records an exception from the delegate in the
                // PolicyResult instead of rethrowing it. The basic-auth header is formatted again
                // each time the delegate runs.
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.GetAccountBalance(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass)
                    )
                );

                // Any non-null deserialized body counts as success and is reported as OK, whatever
                // status the server actually sent.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                // Raising the unauthorized event here lets one listener react to expired
                // credentials for every operation, separately from the operation's own Fail event.
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                // Any other bodiless response is reported as BadRequest, so the real code is lost:
                // a 404 or a 500 both come back as BadRequest.
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Get account structure by access token.
        /// </summary>
        public async void GetAccountStructure(string accessToken)
        {
            try
            {
                // Same offline rule as the balance call: the Fail event is raised immediately and
                // nothing is sent.
                if (!base.IsOnline) { PaybackEvents.RaisePaybackAccountStructureFail(this, new ObjectEventArgs()); return; }
                var response = await AccountStructureGET(accessToken);
                // An empty JSON array deserializes to a non-null list, so it is reported as
                // Received with zero entries rather than as Fail.
                if (response.Item2 != null) { PaybackEvents.RaisePaybackAccountStructureReceived(this, new ObjectEventArgs(response.Item2)); return; }
                PaybackEvents.RaisePaybackAccountStructureFail(this, new ObjectEventArgs());
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for GET requests.
        /// </summary>
        private async Task<(HttpStatusCode, List<Schemas.PaybackAccountStructure>)> AccountStructureGET(string accessToken)
        {
            try
            {
                // Same flow as AccountBalanceGET, except that the body is deserialized as a list
                // of structures.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<List<Schemas.PaybackAccountStructure>>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.GetAccountStructure(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass)
                    )
                );

                // A non-null list, even an empty one, is reported as OK.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                // A 401 raises the shared unauthorized event; the caller then raises
                // AccountStructureFail as well.
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                // Every other bodiless outcome collapses to BadRequest.
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Delete Payback cache by access token.
        /// </summary>
        public async void DeleteCache(string accessToken)
        {
            try
            {
                // Offline is reported through the same Fail event as a rejected request, so
                // listeners cannot tell the two cases apart.
                if (!base.IsOnline) { PaybackEvents.RaisePaybackDeleteCacheFail(this, new ObjectEventArgs()); return; }

                var response = await CacheDELETE(accessToken);
                // Only 204 NoContent counts as success. A 200, even with a body, is reported as
                // DeleteCacheFail, because the wrapper passes the server's status through
                // unchanged.
                if (response.Item1 == HttpStatusCode.NoContent) { PaybackEvents.RaisePaybackDeleteCacheSuccess(this, new ObjectEventArgs()); return; }
                PaybackEvents.RaisePaybackDeleteCacheFail(this, new ObjectEventArgs());
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for Payback DELETE requests.
        /// </summary>
        private async Task<(HttpStatusCode, string)> CacheDELETE(string accessToken)
        {
            try
            {
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                // The body is typed as string but never read; this wrapper returns only the
                // status.
                PolicyResult<Refit.ApiResponse<string>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.DeleteCache(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass)
                    )
                );

                // For any response other than 401, the server's actual status code is passed
                // through, unlike the GET wrappers, which collapse it to OK or BadRequest.
                if(response.Result != null && response.Result.StatusCode != HttpStatusCode.Unauthorized)
                {
                    return (response.Result.StatusCode.Value, null);
                }
                // Reached for a 401: the shared unauthorized event fires before the caller raises
                // DeleteCacheFail.
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Disconnect Payback account by access token.
        /// </summary>
        public async void Disconnect(string accessToken)
        {
            try
            {
                // Unlike most operations here, being offline or getting any status other than 204
                // raises no event at all; listeners hear only about success.
                if (!base.IsOnline) { return; }

                var response = await DisconnectDELETE(accessToken);
                // A 401 still reaches listeners through the unauthorized event raised inside
                // DisconnectDELETE.
                if (response.Item1 == HttpStatusCode.NoContent) { PaybackEvents.RaisePaybackDisconnectSuccess(this, new ObjectEventArgs()); }
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for Payback DELETE requests.
        /// </summary>
        private async Task<(HttpStatusCode, string)> DisconnectDELETE(string accessToken)
        {
            try
            {
                // Same flow as CacheDELETE, calling the Disconnect endpoint instead.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<string>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.Disconnect(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass)
                    )
                );

                // The server's status is returned as is, so the caller's 204 check sees the real
                // code.
                if (response.Result != null && response.Result.StatusCode != HttpStatusCode.Unauthorized)
                {
                    return (response.Result.StatusCode.Value, null);
                }
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Get Payback consents by access token and consents identifier.
        /// </summary>
        public async void GetAccountConsents(string accessToken, string consentsIdentifier)
        {
            try
            {
                // Offline, a missing body or a 401 all leave listeners without a consents event;
                // only received consents produce one.
                if (!base.IsOnline) { return; }
                var response = await AccountConsentsGET(accessToken, consentsIdentifier);
                // The consents object is passed in the event args; this same event also delivers
                // the refreshed state after UpdateAccountConsents.
                if (response.Item2 != null) { PaybackEvents.RaisePaybackAccountConsentsStateReceived(this, new ObjectEventArgs(response.Item2)); }
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for Payback GET requests.
        /// </summary>
        private async Task<(HttpStatusCode, Schemas.PaybackConsents)> AccountConsentsGET(string accessToken, string consentsIdentifier)
        {
            try
            {
                // Same flow as the other GET wrappers, with consentsIdentifier sent after the auth
                // header.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<Schemas.PaybackConsents>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.GetAccountConsents(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass),
                        consentsIdentifier
                    )
                );

                // A non-null consents body is reported as OK regardless of the actual status.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                // Bodiless non-401 responses collapse to BadRequest, which the caller silently
                // ignores.
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Update Payback consents by access token and consents identifier.
        /// </summary>
        public async void UpdateAccountConsents(string accessToken, string consentsIdentifier, Schemas.ActionType actionType)
        {
            try
            {
                // Offline returns without any event and without changing consents.
                if (!base.IsOnline) { return; }
                var body = new Dictionary<string, string>();
                // The enum member's name, not its numeric value, is sent under the key "action".
                body.Add("action", actionType.ToString());

                // Update consents, request response
                var response = await AccountConsentsUPDATE(accessToken, consentsIdentifier, body);

                // If update was successful, get new consents status.
                if (response.Item1 == HttpStatusCode.NoContent)
                {
                    // This call is not awaited because GetAccountConsents is async void, so this
                    // method returns before the refreshed consents arrive through
                    // AccountConsentsStateReceived. Any status other than 204 (including a 401,
                    // which has already raised the unauthorized event) produces no consents event.
                    GetAccountConsents(accessToken, consentsIdentifier);
                }
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for Payback PUT requests.
        /// </summary>
        private async Task<(HttpStatusCode, Schemas.PaybackConsents)> AccountConsentsUPDATE(string accessToken, string consentsIdentifier, Dictionary<string, string> body)
        {
            try
            {
                // Same flow as the other wrappers; the body dictionary is passed after
                // consentsIdentifier.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<Schemas.PaybackConsents>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.UpdateAccountConsents(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass),
                        consentsIdentifier,
                        body
                    )
                );

                // Any body in the PUT response is discarded and only the server's status is
                // returned; current consents are obtained by the follow-up GET instead.
                if (response.Result != null && response.Result.StatusCode != HttpStatusCode.Unauthorized)
                {
                    return (response.Result.StatusCode.Value, null);
                }
                // A 401 here raises the unauthorized event and skips the consents refresh.
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }

        /// <summary>
        /// Get token status by access token.
        /// </summary>
        public async void GetAccountTokenStatus(string accessToken)
        {
            try
            {
                // When offline, TokenStatusFail is raised at once and no request is sent.
                if (!base.IsOnline) { PaybackEvents.RaisePaybackTokenStatusFail(this, new ObjectEventArgs()); return; }
                var response = await AccountTokenStatusGET(accessToken);
                // Success means a non-null token-status body; a 401 yields the unauthorized event
                // followed by TokenStatusFail.
                if (response.Item2 != null) { PaybackEvents.RaisePaybackTokenStatusReceived(this, new ObjectEventArgs(response.Item2)); return; }
                PaybackEvents.RaisePaybackTokenStatusFail(this, new ObjectEventArgs());
            }
            catch (Exception e) { SentrySdk.CaptureException(e); }
        }

        /// <summary>
        /// Polly wrapper for GET requests.
        /// </summary>
        private async Task<(HttpStatusCode, Schemas.PaybackTokenStatus)> AccountTokenStatusGET(string accessToken)
        {
            try
            {
                // Same flow as AccountBalanceGET, with the body deserialized as a token status.
                IEndpoints apiResponse = base.GetRestService<IEndpoints>(BaseUrl);

                PolicyResult<Refit.ApiResponse<Schemas.PaybackTokenStatus>> response = null;
                response = await Policy.ExecuteAndCaptureAsync(async () => await
                    apiResponse.GetAccountTokenStatus(
                        accessToken,
                        base.FormatBasicAuthHeader(Services.EndpointAuthUser, Services.EndpointAuthPass)
                    )
                );

                // Any deserialized body is reported as OK, whatever status the server returned.
                if (response.Result.Content != null)
                {
                    return (HttpStatusCode.OK, response.Result.Content);
                }
                if (response.Result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    PaybackEvents.RaisePaybackUnauthorized(this, new ObjectEventArgs());
                    return (HttpStatusCode.Unauthorized, null);
                }

                // Other bodiless responses collapse to BadRequest; the caller then raises
                // TokenStatusFail.
                return (HttpStatusCode.BadRequest, null);
            }
            catch (UriFormatException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadRequest, null); }
            catch (ArgumentException e) { SentrySdk.CaptureException(e); return (HttpStatusCode.BadGateway, null); }
            catch (Exception e) { SentrySdk.CaptureException(e); return (HttpStatusCode.InternalServerError, null); }
        }
    }
}
