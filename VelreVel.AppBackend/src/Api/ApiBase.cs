/*
 * Builds a Refit client for the given interface over a fresh HttpClient. Its requests pass through
 * logging, then Sentry tracing, then the handler from SslValidator, and Newtonsoft serializes the
 * JSON.
 */
using RenbeTro.BaseApi.Abstractions;
using RenbeTro.BaseApi.Logging;
using Refit;
using VelreVel.AppBackend.Security;
using Sentry;
using System;
using System.Net.Http;

namespace VelreVel.AppBackend.Api
{
    public class ApiBase : BaseComponent
    {
        protected T GetRestService<T>(string baseUrl)
        {
            var httpClient = new HttpClient(new HttpLoggingHandler(new SentryHttpMessageHandler(SslValidator.GetValidatingHandler())))
            {
                // A malformed base URL makes new Uri throw UriFormatException and a null one
                // throws ArgumentNullException, which the calling clients catch.
                BaseAddress = new Uri(baseUrl)
            };

            return RestService.For<T>(httpClient, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }
    }
}
