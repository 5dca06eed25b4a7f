// Stand-in server: the routes of analytics (TortaRex). Posted events (with the X-API-Authorization header) are kept
// in memory; GET lists them, those of one device with ?deviceId=.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class AnalyticsRoutes
    {
        private static readonly List<JsonNode> _events = new List<JsonNode>();

        public static void MapAnalytics(this WebApplication app, SeedData data)
        {
            app.MapPost("/analytics/api/v1/Analytics", async (HttpRequest request) =>
            {
                if (string.IsNullOrEmpty(request.Headers["X-API-Authorization"]))
                    return Results.Unauthorized();
                JsonNode body;
                try
                {
                    body = await JsonNode.ParseAsync(request.Body);
                }
                catch (JsonException)
                {
                    return Results.BadRequest("body must be JSON");
                }
                if (string.IsNullOrEmpty((string)body?["id"]) || string.IsNullOrEmpty((string)body["eventname"]))
                    return Results.BadRequest("id and eventname are required");
                lock (_events)
                    _events.Add(body);
                return Results.Text("stored " + body["id"]);
            });

            app.MapGet("/analytics/api/v1/Analytics", (string deviceId) =>
            {
                lock (_events)
                    return Results.Json(new JsonArray(_events
                        .Where(e => deviceId == null || (string)e["deviceId"] == deviceId)
                        .Select(e => e.DeepClone()).ToArray()));
            });
        }
    }
}
