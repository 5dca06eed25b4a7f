using System.Net.Http;

namespace VelreVel.AppBackend.Security
{
    /// <summary>
    /// The innermost handler of the API clients; certificates are validated as usual.
    /// </summary>
    public static class SslValidator
    {
        public static void Initialize()
        {
        }

        public static HttpMessageHandler GetValidatingHandler()
        {
            return new HttpClientHandler();
        }
    }
}
