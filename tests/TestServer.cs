using StubServer;
using System;
using System.IO;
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
            var app = ServerProgram.Build(Array.Empty<string>());
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls is { Count: > 0 } urls ? new System.Collections.Generic.List<string>(urls)[0] : "http://localhost:5080";
        });

        /// <summary>The server's root URL, starting it first if needed.</summary>
        public static string Root => _root.Value;
    }
}
