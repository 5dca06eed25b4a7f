// Stand-in for the app's backends (app backend, accounts, PAYBACK, store search and information, leaflet and
// offers, analytics, product lookup): one program on loopback, one path prefix per backend, state in memory,
// seed data from data/*.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

namespace StubServer
{
    public static class ServerProgram
    {
        public const string Loopback = "http://localhost";

        public static void Main(string[] args)
        {
            var app = Build(args);
            app.Run();
        }

        /// <summary>Builds the server; the port comes from the setting "Port" (appsettings.json, env Port, --Port).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                // No file watching: the settings are read once at the start.
                Args = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(args, "--hostBuilder:reloadConfigOnChange=false")),
                ContentRootPath = AppContext.BaseDirectory
            });
            var port = builder.Configuration.GetValue("Port", 5080);
            var root = $"{Loopback}:{port}";
            builder.WebHost.UseUrls(root);
            var app = builder.Build();
            var data = new SeedData(Path.Combine(AppContext.BaseDirectory, "data"));
            app.MapAnalytics(data);
            app.MapCatalog(data);
            app.MapStores(data);
            app.MapAccounts(data);
            app.MapAppBackend(data);
            app.MapPayback(data);
            app.MapProducts(data);
            app.MapPaybackPages(data);
            app.MapLegal(data);
            app.MapPromotions(data);
            return app;
        }
    }
}
