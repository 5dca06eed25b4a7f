using Polly;
using Refit;
using RenbeTro.BaseApi.Logging;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RenbeTro.BaseApi.Abstractions
{
    /// <summary>
    /// Base of every REST component: connectivity, a retrying policy and Refit clients that read and
    /// write JSON with Newtonsoft, since the schemas carry Newtonsoft attributes.
    /// </summary>
    public class BaseComponent
    {
        private static readonly RefitSettings _settings = new RefitSettings(new NewtonsoftJsonContentSerializer());

        /// <summary>
        /// Retries a call that failed on the way (no answer, time-out) twice; an answer of the server, whatever its
        /// status, is the result.
        /// </summary>
        public AsyncPolicy Policy { get; } = Polly.Policy
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(2, attempt => TimeSpan.FromMilliseconds(200 * attempt));

        public BaseComponent()
        {
        }

        public bool IsOnline => Connectivity.NetworkAccess == NetworkAccess.Internet;

        protected T GetRestService<T>(string baseUrl)
        {
            var client = new HttpClient(new HttpLoggingHandler())
            {
                BaseAddress = new Uri(baseUrl)
            };
            return RestService.For<T>(client, _settings);
        }

        public string FormatBasicAuthHeader(string user, string password)
        {
            return "Basic " + Base64Encode(user + ":" + password);
        }

        public string FormatOAuthBearerHeader(string token)
        {
            return "Bearer " + token;
        }

        public string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText ?? string.Empty));
        }
    }
}
