/*
 * Fetches a marketing teaser for an environment and location over REST and announces it through an
 * event. GetTeaser turns the enum into a lowercase path segment, does nothing while offline, calls
 * TeaserGET, and raises PaybackEvents.RaisePaybackTeaserReceived only when content came back.
 * TeaserGET builds a Refit client for BaseUrl through the base class, runs the call through the
 * inherited Policy, and turns every outcome into a status and content pair, reporting exceptions
 * to Sentry. BaseUrl must be set before GetTeaser runs.
 */
using Refit;
using RenbeTro.BaseApi.Abstractions;
using Real.PAYBACK.Integration.Schemas;
using Real.PAYBACK.Integration.Interfaces;
using Real.PAYBACK.Integration.Events;
using System;
using System.Threading.Tasks;
using Sentry;
using System.Net.Http;

namespace Real.PAYBACK.Integration.Components
{
    public class MarketingComponent : BaseComponent
    {
        public string BaseUrl { get; set; }
        /// <summary>
        /// Each value maps to the lowercase route segment that GetTeaser sends.
        /// </summary>
        public enum AllarenEnvironment
        {
            Staging,
            Production
        }

        /// <summary>
        /// Callers cannot await this method, so the teaser reaches them only through the event, and
        /// exceptions go to Sentry instead of to the caller.
        /// </summary>
        public async void GetTeaser(AllarenEnvironment environment, int location)
        {
            try
            {
                
                if (!this.IsOnline) return;
                string environmentStr = "";
                if (environment == AllarenEnvironment.Production)
                {
                    environmentStr = "production";
                }
                else if (environment == AllarenEnvironment.Staging)
                {
                    environmentStr = "staging";
                }
                // The status is dropped because only the content decides whether the event fires.
                var (_, response) = await TeaserGET(environmentStr, location);
                if (response != null)
                {
                    PaybackEvents.RaisePaybackTeaserReceived(this, new ObjectEventArgs(response));
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
            }
        }

        async Task<(System.Net.HttpStatusCode httpStatus, PaybackTeaserData content)> TeaserGET(string environment, int location)
        {
            var path = this.ToString() + ".TeaserGET";
            try
            {
                var apiResponse = base.GetRestService<IMarketing>(BaseUrl);
                // ExecuteAndCaptureAsync captures failures instead of throwing them. After a
                // captured failure, Result is null, so reading Content throws and lands in the
                // general catch, which returns InternalServerError.
                var policyResult = await Policy.ExecuteAndCaptureAsync(() => apiResponse.GetTeaser(environment, location));
                // A response with no content, even a successful one, is reported as BadRequest
                // with null content.
                if (policyResult.Result.Content != null)
                {
                    return (System.Net.HttpStatusCode.OK, policyResult.Result.Content);
                }
                else
                {
                    return (System.Net.HttpStatusCode.BadRequest, null);
                }
            }
            catch (System.UriFormatException e)
            {
                SentrySdk.CaptureException(e);
                return (System.Net.HttpStatusCode.BadRequest, null); //refit standard
            }
            catch (System.ArgumentException e)
            {
                SentrySdk.CaptureException(e);
                return (System.Net.HttpStatusCode.BadGateway, null); //refit standard
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
                return (System.Net.HttpStatusCode.InternalServerError, null); //refit standard
            }
        }
    }
}
