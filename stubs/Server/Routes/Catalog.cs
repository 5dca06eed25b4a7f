// Stand-in server: the routes of leaflet, offers and categories (QualaLia). The leaflet of data/leaflet.json is
// given to each known store for the asked ISO week (week=W-YYYY, else the current one), valid Monday to
// Sunday; offers of data/offers.json are filtered by page or category and carry the current week;
// categories of data/categories.json are listed by type with their counted offers.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class CatalogRoutes
    {
        public static void MapCatalog(this WebApplication app, SeedData data)
        {
            app.MapGet("/catalog/blaetterkatalog/webservice/", (string bkz, string week) =>
            {
                if (StoresRoutes.Find(data, bkz) == null)
                    return Results.NotFound($"store {bkz} unknown");
                int w = ISOWeek.GetWeekOfYear(DateTime.Today), y = ISOWeek.GetYear(DateTime.Today);
                var parts = (week ?? $"{w}-{y}").Split('-');
                if (parts.Length != 2 || !int.TryParse(parts[0], out w) || !int.TryParse(parts[1], out y)
                    || y < 2000 || y > 2100 || w < 1 || w > ISOWeek.GetWeeksInYear(y))
                    return Results.BadRequest("week must be W-YYYY");
                var monday = ISOWeek.ToDateTime(y, w, DayOfWeek.Monday);
                var leaflet = data.Load("leaflet");
                foreach (var item in leaflet["Aktion"].AsArray())
                    item["bkz"] = bkz;
                foreach (var flyer in leaflet["Handzettel"].AsArray().Concat(leaflet["Sonderbeilagen"].AsArray()))
                {
                    flyer["bkz"] = bkz;
                    flyer["week"] = w;
                    foreach (var bound in new[] { "validFrom", "displayFrom", "validUntil", "displayUntil" })
                    {
                        flyer[bound + "Date"] = bound.EndsWith("From") ? monday : monday.AddDays(7).AddSeconds(-1);
                        flyer[bound + "Week"] = w;
                        flyer[bound + "WeekYear"] = y;
                    }
                }
                leaflet["Infos"] = new JsonArray(new JsonObject { ["week"] = w, ["year"] = y, ["generation time"] = DateTime.Now });
                return Results.Json(leaflet);
            });

            app.MapGet("/offers/v4/lanvadex.json", (string bkz, string filters) =>
            {
                if (StoresRoutes.Find(data, bkz) == null)
                    return Results.NotFound($"store {bkz} unknown");
                string page = null;
                if (filters != null)
                {
                    try
                    {
                        page = JsonNode.Parse(filters)?["filters"]?["seite"]?.ToString();
                    }
                    catch (JsonException)
                    {
                        return Results.BadRequest("filters must be JSON");
                    }
                }
                return Offers(data, o => page == null || (string)o["seite"] == page);
            });

            app.MapGet("/offers/v4/lanvadex/kategorien/{id}/angebote.json", (string id, string bkz) =>
            {
                if (StoresRoutes.Find(data, bkz) == null || !data.Load("categories").AsArray().Any(c => (string)c["id"] == id))
                    return Results.NotFound($"store {bkz} or category {id} unknown");
                return Offers(data, o => (string)o["kategorie"] == id);
            });

            app.MapGet("/offers/v4/lanvadex/typen/{kind}/kategorien.json", (string kind, string bkz) =>
            {
                if (StoresRoutes.Find(data, bkz) == null || (kind != "food" && kind != "nonfood"))
                    return Results.NotFound($"store {bkz} or type {kind} unknown");
                var offers = data.Load("offers").AsArray();
                var categories = data.Load("categories").AsArray().Where(c => (string)c["typ"] == kind).ToArray();
                foreach (var c in categories)
                    c["count_offers"] = offers.Count(o => (string)o["kategorie"] == (string)c["id"]).ToString();
                return Results.Json(Envelope("kategorien", categories.Select(c => c.DeepClone())));
            });
        }

        private static IResult Offers(SeedData data, Func<JsonNode, bool> filter)
        {
            var offers = data.Load("offers").AsArray().Where(filter).Select(o => o.DeepClone()).ToArray();
            foreach (var o in offers)
            {
                o["kw"] = ISOWeek.GetWeekOfYear(DateTime.Today).ToString();
                o["jahr"] = ISOWeek.GetYear(DateTime.Today).ToString();
            }
            return Results.Json(Envelope("angebote", offers));
        }

        /// <summary>The answer frame of the store search and offers services: stat, timestamp, result.NAME.</summary>
        internal static JsonObject Envelope(string name, System.Collections.Generic.IEnumerable<JsonNode> items) => new JsonObject
        {
            ["stat"] = "ok",
            ["timestamp"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["result"] = new JsonObject { [name] = new JsonArray(items.ToArray()) }
        };
    }
}
