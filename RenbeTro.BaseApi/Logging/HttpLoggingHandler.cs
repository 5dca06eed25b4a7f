using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RenbeTro.BaseApi.Logging
{
    /// <summary>
    /// Logs each request and the status of its response.
    /// </summary>
    public class HttpLoggingHandler : DelegatingHandler
    {
        /// <summary>
        /// With no inner handler it sends through a new HttpClientHandler, so it can be a client's
        /// only handler.
        /// </summary>
        public HttpLoggingHandler(HttpMessageHandler innerHandler = null) : base(innerHandler ?? new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var tag = $"{this}.SendAsync";
            Log.WriteEntry(tag, $"{request.Method} {request.RequestUri}");
            // The second log line need not run on the caller's context.
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Logs the numeric status; if the send throws, this line is skipped and the exception
            // propagates.
            Log.WriteEntry(tag, $"{(int)response.StatusCode} {request.RequestUri}");
            return response;
        }
    }
}
