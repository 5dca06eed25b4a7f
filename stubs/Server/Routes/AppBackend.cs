// Stand-in server: the routes of the app backend (VelreVel.AppBackend) under /backend. Every call needs "Authorization: Bearer
// base64(key)" (setting AppBackendKey, default the app's YOUR_API_KEY). Config hands out base URLs on this server;
// app users, push users, coupon activations and views, geofence events, devices and sent pushes are kept in
// memory; coupons, feed, ads, geofences, store states, versions and notices come from data/backend.json (texts
// given per language are picked by langCode, "de" else), offers and categories from QualaLia's offers.json and
// categories.json, stores from stores.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StubServer
{
    public static class AppBackendRoutes
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, JsonObject> _users = new Dictionary<string, JsonObject>();
        private static readonly Dictionary<string, JsonObject> _pushUsers = new Dictionary<string, JsonObject>();
        private static readonly Dictionary<string, HashSet<string>> _campaigns = new Dictionary<string, HashSet<string>>();
        private static readonly Dictionary<string, HashSet<string>> _viewed = new Dictionary<string, HashSet<string>>();

        /// <summary>Reported geofence events, uploaded device data and sent pushes, in arrival order.</summary>
        public static readonly List<JsonObject> GeofenceEvents = new List<JsonObject>(), Devices = new List<JsonObject>(), Pushes = new List<JsonObject>();

        public static void MapAppBackend(this WebApplication app, SeedData data)
        {
            var token = "Bearer " + Convert.ToBase64String(Encoding.UTF8.GetBytes(app.Configuration["AppBackendKey"] ?? "YOUR_API_KEY"));
            var g = app.MapGroup("/backend");
            g.AddEndpointFilter(async (ctx, next) =>
                ctx.HttpContext.Request.Headers.Authorization == token ? await next(ctx) : Results.Unauthorized());

            g.MapGet("/config/{appId}/{platform}", (HttpRequest r, string appId, string platform) =>
            {
                if (!Versions(data, appId, platform).Any())
                    return Results.NotFound($"app {appId} on {platform} unknown");
                var root = $"{r.Scheme}://{r.Host}";
                var accounts = root + "/accounts";
                return Results.Json(new JsonObject
                {
                    ["rossoBasePlatformUrl"] = accounts + "/platform/{0}",
                    ["rossoBaseProviderAuthUrl"] = accounts + "/rap/{0}",
                    ["rossoBaseRossoUrl"] = accounts,
                    ["rossoFallbackRossoUrl"] = accounts,
                    ["rossoRecoveryUrl"] = accounts,
                    ["rossoTokenLinkTemplateUrl"] = "/v1/users/referrer/{0}?token={1}",
                    ["rossoTokenURL"] = accounts,
                    ["rossoUserMeURL"] = accounts,
                    ["rossoUsersURL"] = accounts,
                    ["paybackBaseURL"] = root + "/payback",
                    ["paybackOAuthRedirectURL"] = root + "/payback/oauth/done",
                    ["paybackTeaserBaseUrl"] = root + "/payback/teaser",
                    ["offersServiceBaseUrl"] = root + "/offers",
                    ["catalogServiceBaseUrl"] = root + "/catalog",
                    ["storeInfoServiceBaseUrl"] = root + "/storeinfo",
                    ["storeSearchServiceBaseUrl"] = root + "/storesearch",
                    ["aaaSBaseUrl"] = root + "/products/"
                });
            });

            // App users: looked up by id, by account number or push player id (a reference padded with ten
            // characters on each side, Base64), created with a new id, updated.
            g.MapGet("/users/{id}", (string id) => Locked(() =>
                _users.TryGetValue(id, out var u) ? Results.Json(u) : Results.NotFound($"user {id} unknown")));
            g.MapPost("/users/byNumber", async (HttpRequest r) => FindUser(await Body(r), "r"));
            g.MapPost("/users", async (HttpRequest r) => { var b = await Body(r); return FindUser(b, (string)b?["referenceType"]); });
            g.MapPost("/users/addNew", async (HttpRequest r) =>
            {
                var user = await Body(r);
                if (user == null)
                    return Results.BadRequest("user expected");
                return Locked(() =>
                {
                    if (UserBy("accountNumber", (string)user["accountNumber"]) != null || UserBy("oneSignalPlayerId", (string)user["oneSignalPlayerId"]) != null)
                        return Results.Conflict("account number or player id has a profile already");
                    var id = Guid.NewGuid().ToString("N");
                    user["id"] = id;
                    _users[id] = user;
                    return Results.Json(id);
                });
            });
            g.MapPut("/users/update/{id}", async (HttpRequest r, string id) =>
            {
                var user = await Body(r);
                return Locked(() =>
                {
                    if (user == null || !_users.ContainsKey(id))
                        return Results.NotFound($"user {id} unknown");
                    user["id"] = id;
                    _users[id] = user;
                    return Results.Json(user);
                });
            });

            // Coupons of a user (appUserId is Base64 of the id, none for a guest): those without campaign and
            // those of activated campaigns, while valid; the count is of those not viewed yet.
            g.MapPost("/api/coupons", async (HttpRequest r, string langCode) =>
                WithUser(await Body(r), id => Results.Json(Coupons(data, id, langCode).ToArray())));
            g.MapPost("/api/coupons/available", async (HttpRequest r) => WithUser(await Body(r), id => Results.Json(new JsonObject
            {
                ["timestamp"] = DateTime.Now,
                ["couponsAvailable"] = Coupons(data, id, null).Count(c => !Set(_viewed, id).Contains((string)c["id"]))
            })));
            g.MapPost("/api/coupons/logEvent", async (HttpRequest r) =>
            {
                var body = await Body(r);
                return WithUser(body, id =>
                {
                    var coupon = (string)body["couponId"];
                    if (id == null || !Coupons(data, id, null).Any(c => (string)c["id"] == coupon))
                        return Results.NotFound($"coupon {coupon} not held");
                    Set(_viewed, id).Add(coupon);
                    return Results.Ok();
                });
            });
            g.MapPost("/api/coupons/activate", async (HttpRequest r) =>
            {
                var body = await Body(r);
                return WithUser(body, id =>
                {
                    var campaign = (string)body["couponCampaign"];
                    if (id == null || campaign == null || !Seed(data, "coupons").Any(c => (string)c["campaign"] == campaign))
                        return Results.NotFound($"campaign {campaign} unknown");
                    Set(_campaigns, id).Add(campaign);
                    return Results.Ok();
                });
            });

            g.MapGet("/api/feed/{bkz}", (string bkz, string dateStart, string dateEnd, string langCode) =>
            {
                if (Store(data, bkz) == null)
                    return Results.NotFound($"store {bkz} unknown");
                if (!DateTime.TryParse(dateStart, CultureInfo.InvariantCulture, DateTimeStyles.None, out var from)
                    || !DateTime.TryParse(dateEnd, CultureInfo.InvariantCulture, DateTimeStyles.None, out var till) || till < from)
                    return Results.BadRequest("dateStart and dateEnd must be dates in order");
                return Results.Json(Seed(data, "feed").Where(f => ForStore(f, bkz)
                    && (DateTime)f["validFrom"] <= till && (DateTime)f["validTill"] >= from).Select(f => Localize(f, langCode)).ToArray());
            });

            g.MapPost("/ads", async (HttpRequest r) =>
            {
                var body = await Body(r);
                var bkz = (string)body?["storeBkz"];
                if (Store(data, bkz) == null)
                    return Results.NotFound($"store {bkz} unknown");
                return Results.Json(Seed(data, "ads").Where(a => ForStore(a, bkz) && (string)a["position"] == (string)body["position"]
                    && (DateTime)a["validFrom"] <= DateTime.Now && (DateTime)a["validTill"] >= DateTime.Now)
                    .Select(a => Localize(a, (string)body["langCode"])).ToArray());
            });

            g.MapGet("/api/geofence", () => Results.Json(Seed(data, "geofences").ToArray()));
            g.MapPost("/api/geofence", async (HttpRequest r) =>
            {
                var body = await Body(r);
                var state = body?["state"]?.ToString();
                var states = new[] { "Entered", "Exited", "Lingered" };
                state = int.TryParse(state, out var i) && i >= 0 && i < 3 ? states[i] : states.FirstOrDefault(s => s.Equals(state, StringComparison.OrdinalIgnoreCase));
                if (state == null)
                    return Results.BadRequest("state must be Entered, Exited or Lingered");
                var geofence = (string)body["geofenceId"];
                return Locked(() =>
                {
                    if (!_users.ContainsKey((string)body["appUserId"] ?? "") || !Seed(data, "geofences").Any(f => (string)f["id"] == geofence))
                        return Results.NotFound($"user or geofence {geofence} unknown");
                    body["state"] = state;
                    GeofenceEvents.Add(body);
                    return Results.Ok();
                });
            });

            // Store states: every store of stores.json, closed or not advertising as backend.json says; a
            // store stops advertising on its ads cut-off date.
            g.MapGet("/stores", () => Results.Json(data.Load("stores").AsArray().Select(s => StoreState(data, (string)s["bkz"])).ToArray()));
            g.MapGet("/stores/{bkz}", (string bkz) => Store(data, bkz) == null ? Results.NotFound($"store {bkz} unknown") : Results.Json(StoreState(data, bkz)));

            g.MapGet("/offers", (string bkz, int page) => Offers(data, bkz, o => (string)o["seite"] == page.ToString()));
            g.MapGet("/offers/category/{categoryId}", (string categoryId, string bkz) =>
                !data.Load("categories").AsArray().Any(c => (string)c["id"] == categoryId)
                    ? Results.NotFound($"category {categoryId} unknown")
                    : Offers(data, bkz, o => (string)o["kategorie"] == categoryId));
            g.MapGet("/offers/categories/{type}", (string type, string bkz) =>
            {
                if (Store(data, bkz) == null || (type != "food" && type != "nonfood"))
                    return Results.NotFound($"store {bkz} or type {type} unknown");
                var offers = data.Load("offers").AsArray();
                var categories = data.Load("categories").AsArray().Where(c => (string)c["typ"] == type).Select(c => c.DeepClone()).ToArray();
                foreach (var c in categories)
                    c["count_offers"] = offers.Count(o => (string)o["kategorie"] == (string)c["id"]).ToString();
                return Results.Json(Envelope("kategorien", categories));
            });

            g.MapGet("/versions", () => Results.Json(Seed(data, "versions").ToArray()));
            g.MapGet("/versions/latest/{appId}/{platform}", (string appId, string platform) =>
            {
                var versions = Versions(data, appId, platform).OrderByDescending(v => int.Parse((string)v["buildNumber"])).ToArray();
                return versions.Length == 0 ? Results.NotFound($"app {appId} on {platform} unknown") : Results.Json(versions);
            });
            g.MapGet("/versions/{id}", (string id) =>
            {
                var versions = Seed(data, "versions").Where(v => (string)v["id"] == id).ToArray();
                return versions.Length == 0 ? Results.NotFound($"version {id} unknown") : Results.Json(versions);
            });
            g.MapPost("/devices", async (HttpRequest r) =>
            {
                var device = await Body(r);
                if (string.IsNullOrEmpty((string)device?["platform"]))
                    return Results.BadRequest("platform expected");
                Locked(() => { Devices.Add(device); return null; });
                return Results.Json(device);
            });

            // Push users by id; a push goes to the players known as push users or app users.
            g.MapGet("/push/users/{id}", (string id) => Locked(() =>
                _pushUsers.TryGetValue(id, out var u) ? Results.Json(u) : Results.NotFound($"push user {id} unknown")));
            g.MapPost("/push/users", async (HttpRequest r) =>
            {
                var user = await Body(r);
                if (string.IsNullOrEmpty((string)user?["playerId"]))
                    return Results.BadRequest("playerId expected");
                return Locked(() =>
                {
                    var id = (string)user["id"];
                    if (string.IsNullOrEmpty(id))
                        user["id"] = id = Guid.NewGuid().ToString("N");
                    if (_pushUsers.ContainsKey(id))
                        return Results.Conflict($"push user {id} exists");
                    _pushUsers[id] = user;
                    return Results.Created($"/backend/push/users/{id}", user);
                });
            });
            g.MapPut("/push/users/{id}", async (HttpRequest r, string id) =>
            {
                var user = await Body(r);
                return Locked(() =>
                {
                    if (user == null || !_pushUsers.ContainsKey(id))
                        return Results.NotFound($"push user {id} unknown");
                    user["id"] = id;
                    _pushUsers[id] = user;
                    return Results.Ok();
                });
            });
            g.MapDelete("/push/users/{id}", (string id) => Locked(() =>
                _pushUsers.Remove(id) ? Results.Ok() : Results.NotFound($"push user {id} unknown")));
            g.MapPost("/push/onesignal", async (HttpRequest r) =>
            {
                var push = await Body(r);
                var players = push?["playerIds"] as JsonArray;
                if (string.IsNullOrEmpty((string)push?["templateId"]) || players == null || players.Count == 0)
                    return Results.BadRequest("templateId and playerIds expected");
                return Locked(() =>
                {
                    var known = players.Select(p => (string)p).Where(p => _pushUsers.Values.Concat(_users.Values)
                        .Any(u => p == (string)(u["playerId"] ?? u["oneSignalPlayerId"]))).ToArray();
                    foreach (var p in known)
                        Pushes.Add(new JsonObject { ["appId"] = (string)push["oneSignalAppId"], ["templateId"] = (string)push["templateId"], ["playerId"] = p });
                    return known.Length == 0 ? Results.NotFound("no known player") : Results.Json(new JsonObject { ["recipients"] = known.Length });
                });
            });

            g.MapGet("/notice/{appId}/{platform}", (string appId, string platform) =>
            {
                var notice = Seed(data, "notices").FirstOrDefault(n => (string)n["appId"] == appId
                    && ((string)n["platform"]).Equals(platform, StringComparison.OrdinalIgnoreCase)
                    && (DateTime)n["validFrom"] <= DateTime.Now && (DateTime)n["validTill"] >= DateTime.Now);
                return notice == null ? Results.NotFound("no notice") : Results.Json(notice);
            });
        }

        private static IResult Locked(Func<IResult> action)
        {
            lock (_lock)
            {
                return action();
            }
        }

        private static async Task<JsonObject> Body(HttpRequest r)
        {
            var text = await new StreamReader(r.Body).ReadToEndAsync();
            try
            {
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IEnumerable<JsonNode> Seed(SeedData data, string name) => data.Load("backend")[name].AsArray();

        private static JsonNode Store(SeedData data, string bkz) => data.Load("stores").AsArray().FirstOrDefault(s => (string)s["bkz"] == bkz);

        private static bool ForStore(JsonNode item, string bkz) => item["stores"] == null || item["stores"].AsArray().Any(s => (string)s == bkz);

        private static IEnumerable<JsonNode> Versions(SeedData data, string appId, string platform) =>
            Seed(data, "versions").Where(v => (string)v["appId"] == appId && ((string)v["platform"]).Equals(platform, StringComparison.OrdinalIgnoreCase));

        /// <summary>The user holding this non-empty value in the field; call under the lock.</summary>
        private static JsonObject UserBy(string field, string value) =>
            string.IsNullOrEmpty(value) ? null : _users.Values.FirstOrDefault(u => (string)u[field] == value);

        private static IResult FindUser(JsonObject body, string type)
        {
            string reference;
            try
            {
                reference = Encoding.UTF8.GetString(Convert.FromBase64String((string)body?["reference"] ?? ""));
            }
            catch (FormatException)
            {
                return Results.BadRequest("reference must be Base64");
            }
            var field = type == "r" ? "accountNumber" : type == "o" ? "oneSignalPlayerId" : null;
            if (field == null || reference.Length <= 20)
                return Results.BadRequest("referenceType r or o and a padded reference expected");
            return Locked(() =>
            {
                var user = UserBy(field, reference.Substring(10, reference.Length - 20));
                return user == null ? Results.NotFound("no such user") : Results.Json(user);
            });
        }

        /// <summary>Runs the action for the user of appUserId (null for none), under the lock.</summary>
        private static IResult WithUser(JsonObject body, Func<string, IResult> action)
        {
            string id = null;
            if (!string.IsNullOrEmpty((string)body?["appUserId"]))
            {
                try
                {
                    id = Encoding.UTF8.GetString(Convert.FromBase64String((string)body["appUserId"]));
                }
                catch (FormatException)
                {
                    return Results.BadRequest("appUserId must be Base64");
                }
            }
            return Locked(() => id != null && !_users.ContainsKey(id) ? Results.NotFound($"user {id} unknown") : action(id));
        }

        private static HashSet<string> Set(Dictionary<string, HashSet<string>> sets, string id) =>
            sets.TryGetValue(id, out var set) ? set : sets[id] = new HashSet<string>();

        /// <summary>The valid coupons a user holds, in the language asked; none for a guest. Call under the lock.</summary>
        private static IEnumerable<JsonNode> Coupons(SeedData data, string id, string lang)
        {
            if (id == null)
                return Enumerable.Empty<JsonNode>();
            var user = _users[id];
            return Seed(data, "coupons").Where(c => (c["campaign"] == null || Set(_campaigns, id).Contains((string)c["campaign"]))
                && (DateTime)c["validTill"] >= DateTime.Now).Select(c =>
                {
                    c["appUserId"] = id;
                    c["accountNumber"] = (string)user["accountNumber"];
                    return Localize(c, lang);
                }).ToList();
        }

        /// <summary>Replaces each text given per language by the one of lang, else the German one.</summary>
        private static JsonNode Localize(JsonNode item, string lang)
        {
            foreach (var p in item.AsObject().ToList())
            {
                if (p.Value is JsonObject texts && texts["de"] != null)
                    item[p.Key] = (texts[lang ?? "de"] ?? texts["de"]).DeepClone();
            }
            return item;
        }

        private static JsonObject StoreState(SeedData data, string bkz)
        {
            var state = data.Load("backend")["storeStates"][bkz];
            var cutOff = (DateTime?)state?["adsCutOffDate"];
            return new JsonObject
            {
                ["storeId"] = bkz,
                ["isClosed"] = (bool?)state?["isClosed"] ?? false,
                ["isNotAdvertising"] = cutOff <= DateTime.Now,
                ["adsCutOffDate"] = cutOff
            };
        }

        private static IResult Offers(SeedData data, string bkz, Func<JsonNode, bool> filter)
        {
            if (Store(data, bkz) == null)
                return Results.NotFound($"store {bkz} unknown");
            var offers = StoreState(data, bkz)["isNotAdvertising"].GetValue<bool>() ? new JsonNode[0]
                : data.Load("offers").AsArray().Where(filter).Select(o => o.DeepClone()).ToArray();
            foreach (var o in offers)
            {
                o["kw"] = ISOWeek.GetWeekOfYear(DateTime.Today).ToString();
                o["jahr"] = ISOWeek.GetYear(DateTime.Today).ToString();
            }
            return Results.Json(Envelope("angebote", offers));
        }

        private static JsonObject Envelope(string name, JsonNode[] items) => new JsonObject
        {
            ["stat"] = "ok",
            ["timestamp"] = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["result"] = new JsonObject { [name] = new JsonArray(items) }
        };
    }
}
