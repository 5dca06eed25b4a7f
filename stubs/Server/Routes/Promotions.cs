// Stand-in server: the web game (prize draw) of a DiscountRedeemable ad of data/backend.json, the page that the
// app's promotion page (DravaVo) loads under /backend/promotions, plain HTML for the web view, so without the backend's
// key. It is shown to the account user (Real.MELBENO) of its token, who takes part once per promotion. State in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class PromotionsRoutes
    {
        private static readonly ConcurrentDictionary<string, bool> _entries = new ConcurrentDictionary<string, bool>();

        public static void MapPromotions(this WebApplication app, SeedData data)
        {
            app.MapGet("/backend/promotions/{id}", (string id, string token) => Game(data, id, token, (user, ad) =>
                _entries.ContainsKey(id + "/" + (string)user["uuid"])
                    ? Html(200, ad, "<p>You take part in the draw.</p>")
                    : Html(200, ad, $"<form method=\"post\" action=\"{id}?token={WebUtility.UrlEncode(token)}\"><button>Take part</button></form>")));

            app.MapPost("/backend/promotions/{id}", (string id, string token) => Game(data, id, token, (user, ad) =>
                _entries.TryAdd(id + "/" + (string)user["uuid"], true)
                    ? Html(200, ad, "<p>Thank you, you take part in the draw.</p>")
                    : Html(409, ad, "<p>You already take part in the draw.</p>")));
        }

        /// <summary>The game of a DiscountRedeemable ad for the token's user: 404 for another id, 401 without a user.</summary>
        private static IResult Game(SeedData data, string id, string token, System.Func<JsonObject, JsonNode, IResult> page)
        {
            var ad = data.Load("backend")["ads"].AsArray().FirstOrDefault(a => (string)a["id"] == id && (string)a["feedItemType"] == "DiscountRedeemable");
            if (ad == null)
            {
                return Results.NotFound($"promotion {id} unknown");
            }
            var user = AccountsRoutes.UserForToken(token);
            return user == null ? Html(401, ad, "<p>Please sign in again.</p>") : page(user, ad);
        }

        private static IResult Html(int status, JsonNode ad, string body) =>
            Results.Content($"<html><body><h1>{WebUtility.HtmlEncode(ad["title"] is JsonObject title ? (string)title["de"] : (string)ad["title"])}</h1>{body}</body></html>",
                "text/html", System.Text.Encoding.UTF8, status);
    }
}
