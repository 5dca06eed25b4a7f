using StubServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts stubs/Server once for all tests on its setting's port, and gives the device a fresh data folder.
    /// </summary>
    public static class TestServer
    {
        private static readonly Lazy<string> _root = new Lazy<string>(() =>
        {
            StandIn.DataFolder = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));
            // Another test run on this machine may hold the port for a while: wait for it, at most two minutes.
            for (var attempt = 0; ; attempt++)
            {
                var app = ServerProgram.Build(Array.Empty<string>());
                try
                {
                    app.StartAsync().GetAwaiter().GetResult();
                    break;
                }
                catch (IOException) when (attempt < 120)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            return "http://localhost:5080";
        });

        /// <summary>The server's root URL, starting it first if needed.</summary>
        public static string Root => _root.Value;

        /// <summary>The seeded PAYBACK member signs in on the OAuth page (its form sent), which links the member to the page's account.</summary>
        public static HttpResponseMessage PaybackSignIn(string oauthPage) =>
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }).PostAsync(oauthPage, new FormUrlEncodedContent(new Dictionary<string, string> { ["number"] = "4711000012", ["password"] = "punkte12" })).Result;
    }
}
