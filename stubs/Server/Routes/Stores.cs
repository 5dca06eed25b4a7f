// Stand-in server: the routes of store search and store information (Real.StoreInfo). Store search lists the stores of
// data/stores.json, or those within a radius (km) of a point sorted by distance; a special opening's "day"
// (0 = Monday) becomes starttime/endtime (Unix seconds) in the current week. Store information joins the store
// with its details in data/storeinfo.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class StoresRoutes
    {
        public static void MapStores(this WebApplication app, SeedData data)
        {
            app.MapGet("/storesearch/v4/realmaerkte.json", (HttpRequest request) =>
            {
                var stores = Stores(data).AsArray().ToList();
                string lat = request.Query["lat"], lng = request.Query["lng"], radius = request.Query["radius"];
                if (lat != null || lng != null || radius != null)
                {
                    if (!double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var la)
                        || !double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var lo)
                        || !double.TryParse(radius ?? "50", NumberStyles.Float, CultureInfo.InvariantCulture, out var km))
                        return Results.BadRequest("lat, lng and radius must be numbers");
                    stores = stores.Select(s => (s, d: Distance(la, lo, Coordinate(s, "breite"), Coordinate(s, "laenge"))))
                        .Where(x => x.d <= km).OrderBy(x => x.d).Select(x => x.s).ToList();
                }
                return Results.Json(CatalogRoutes.Envelope("maerkte", stores.Select(s => s.DeepClone())));
            });

            app.MapGet("/storeinfo/webservices/storeInformation", (string bkz) =>
            {
                var store = Find(data, bkz);
                var info = data.Load("storeinfo")[bkz ?? ""];
                if (store == null || info == null)
                    return Results.NotFound($"store {bkz} unknown");
                var days = store["oeffnung_einzeltage"];
                var details = new JsonObject
                {
                    ["bkz"] = long.Parse((string)store["bkz"]),
                    ["mmsBkz"] = long.Parse((string)store["mms_bkz"]),
                    ["regionRegional"] = long.Parse((string)store["region_regional"]),
                    ["storeName"] = (string)store["name"],
                    ["street"] = (string)store["strasse"],
                    ["zipCode"] = (string)store["plz"],
                    ["city"] = (string)store["ort"],
                    ["dialingCode"] = (string)store["vorwahl"],
                    ["phone"] = (string)store["telefon_vw"],
                    ["fax"] = (string)store["telefax_vw"],
                    ["latitude"] = Coordinate(store, "breite"),
                    ["longitude"] = Coordinate(store, "laenge")
                };
                var names = new[] { "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday" };
                var keys = new[] { "mo", "di", "mi", "do", "fr", "sa", "so" };
                for (int i = 0; i < 7; i++)
                {
                    details[names[i] + "Start"] = (string)days[keys[i]]["start"];
                    details[names[i] + "End"] = (string)days[keys[i]]["end"];
                }
                info["store"] = details;
                return Results.Json(info);
            });
        }

        /// <summary>The stores of data/stores.json with this week's special openings in Unix seconds.</summary>
        public static JsonNode Stores(SeedData data)
        {
            var stores = data.Load("stores");
            var monday = DateTime.UtcNow.Date.AddDays(-(((int)DateTime.UtcNow.DayOfWeek + 6) % 7));
            foreach (var special in stores.AsArray().SelectMany(s => s["sonderoeffnungszeiten"].AsArray()))
            {
                var day = new DateTimeOffset(monday.AddDays((int)special["day"]), TimeSpan.Zero);
                special["starttime"] = day.ToUnixTimeSeconds().ToString();
                special["endtime"] = day.AddHours(23).ToUnixTimeSeconds().ToString();
            }
            return stores;
        }

        /// <summary>The store with this bkz, or null.</summary>
        public static JsonNode Find(SeedData data, string bkz) =>
            Stores(data).AsArray().FirstOrDefault(s => (string)s["bkz"] == bkz);

        private static double Coordinate(JsonNode store, string name) =>
            double.Parse((string)store[name], CultureInfo.InvariantCulture);

        /// <summary>Great-circle distance in km (haversine).</summary>
        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            double rad(double deg) => deg * Math.PI / 180.0;
            var h = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2)
                + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lng2 - lng1) / 2), 2);
            return 2 * 6371.0 * Math.Asin(Math.Sqrt(h));
        }
    }
}
