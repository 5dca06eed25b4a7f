// Stand-in server: the legal documents the app's web view page opens (DravaVo LegalUrls: terms, privacy statement,
// imprint), as HTML pages from data/legal.json; an unknown document gives 404.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    public static class LegalRoutes
    {
        public static void MapLegal(this WebApplication app, SeedData data)
        {
            app.MapGet("/legal/{name}", (string name) =>
            {
                var document = data.Load("legal")[name];
                return document == null
                    ? Results.NotFound($"document {name} unknown")
                    : Results.Content($"<html><body><h1>{document["title"]}</h1>{document["html"]}</body></html>", "text/html; charset=utf-8");
            });
        }
    }
}
