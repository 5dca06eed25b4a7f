// Stand-in server: the routes of PAYBACK (Real.PAYBACK.Integration), the PAYBACK integration backend. Every call but the OAuth page
// and the teaser carries the app's Basic auth and X-Payback-Bearer, an access token of accounts (Real.MELBENO). State per
// account user, in memory: the OAuth link (valid until it expires or is unlinked), the cached balance and the
// granted consents. The PAYBACK members (number, password, points, cards) come from data/payback.json.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace StubServer
{
    public static class PaybackRoutes
    {
        /// <summary>PAYBACK-side state of one account user.</summary>
        private class Link
        {
            public string UserId;
            public DateTime ExpiresAt;
            public JsonObject Balance;
            public ConcurrentDictionary<string, DateTime> Consents = new ConcurrentDictionary<string, DateTime>();
        }

        private static readonly ConcurrentDictionary<string, Link> _links = new ConcurrentDictionary<string, Link>();
        private static readonly ConcurrentDictionary<string, JsonObject> _accounts = new ConcurrentDictionary<string, JsonObject>();
        private static JsonNode _seed;

        /// <summary>Lifetime of an OAuth link in seconds: the setting PaybackLinkSeconds, else the seed's linkDays.</summary>
        public static int LinkSeconds { get; set; }

        public static void MapPayback(this WebApplication app, SeedData data)
        {
            _seed = data.Load("payback");
            LinkSeconds = app.Configuration.GetValue("PaybackLinkSeconds", (int)_seed["linkDays"] * 86400);

            app.MapGet("/payback/users/me", (HttpRequest request) =>
            {
                var user = UserOf(request);
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                string id = (string)user["uuid"];
                _links.TryGetValue(id, out var link);
                var expires = link?.ExpiresAt ?? DateTime.MinValue;
                var consents = link == null ? new object[0] : link.Consents.Select(c => (object)new { consent = c.Key, created_at = c.Value }).ToArray();
                return Results.Json(new
                {
                    oauth = new { valid = expires > DateTime.UtcNow, active = link != null, expires_at = expires },
                    uuid = id,
                    number = (string)user["paybackNumber"],
                    consents
                });
            });

            app.MapGet("/payback/accounts/me/balance.json", (HttpRequest request) => Linked(request, (link, number) =>
            {
                if (link.Balance == null)
                {
                    var account = Account(number);
                    int available = (int)account["available"], blocked = (int)account["blocked"];
                    link.Balance = new JsonObject
                    {
                        ["totalPointsAmount"] = (available + blocked).ToString(),
                        ["availablePointsAmount"] = available.ToString(),
                        ["blockedPointsAmount"] = blocked.ToString()
                    };
                }
                return Results.Json(link.Balance.DeepClone());
            }));

            app.MapDelete("/payback/accounts/me/balance/.cache.json", (HttpRequest request) => Linked(request, (link, number) =>
            {
                link.Balance = null;
                return Results.NoContent();
            }));

            app.MapGet("/payback/accounts/me/structure.json", (HttpRequest request) => Linked(request, (link, number) =>
            {
                var cards = new JsonArray(Card(number, true, false));
                foreach (var card in Account(number)["cards"]?.AsArray() ?? new JsonArray())
                {
                    cards.Add(Card((string)card["paybackNumber"], false, (bool)card["blocked"]));
                }
                return Results.Json(cards);
            }));

            app.MapGet("/payback/accounts/me/consents/{name}.json", (HttpRequest request, string name) => Linked(request, (link, number) =>
            {
                if (_seed["consents"][name]?.DeepClone() is not JsonObject consent)
                {
                    return Error(404, "Unknown consent " + name);
                }
                consent["shortName"] = name;
                consent["status"] = link.Consents.ContainsKey(name);
                return Results.Json(consent);
            }));

            app.MapPatch("/payback/accounts/me/consents/{name}.json", async (HttpRequest request, string name) =>
            {
                string action = request.HasFormContentType ? (await request.ReadFormAsync())["action"].ToString() : "";
                return Linked(request, (link, number) =>
                {
                    if (_seed["consents"][name] == null)
                    {
                        return Error(404, "Unknown consent " + name);
                    }
                    if (action == "grant")
                    {
                        link.Consents.TryAdd(name, DateTime.UtcNow);
                    }
                    else if (action == "revoke")
                    {
                        link.Consents.TryRemove(name, out _);
                    }
                    else
                    {
                        return Error(400, "Action must be grant or revoke");
                    }
                    return Results.NoContent();
                });
            });

            app.MapDelete("/payback/oauth.json", (HttpRequest request) => Linked(request, (link, number) =>
            {
                _links.TryRemove(link.UserId, out _);
                return Results.NoContent();
            }));

            // The OAuth page the app's web view opens for the signed-in user (bearer): a PAYBACK member signs in with
            // number and password, which links the member to the account; then it goes back to the app's redirect
            // address.
            app.MapGet("/payback/oauth", (string redirect_uri, string bearer) => OAuthPage(redirect_uri, bearer, ""));

            app.MapPost("/payback/oauth", async (HttpRequest request, string redirect_uri, string bearer) =>
            {
                var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
                string number = form["number"];
                var member = string.IsNullOrEmpty(number) ? null : _seed["members"][number];
                string id = member == null || (string)member["password"] != form["password"] ? null : AccountsRoutes.LinkPayback(bearer, number);
                if (id == null || string.IsNullOrEmpty(redirect_uri))
                {
                    return OAuthPage(redirect_uri, bearer, "<p>Wrong PAYBACK number or password.</p>");
                }
                var link = _links.GetOrAdd(id, uuid => new Link { UserId = uuid });
                lock (link)
                {
                    link.ExpiresAt = DateTime.UtcNow.AddSeconds(LinkSeconds);
                    link.Balance = null;
                }
                return Results.Redirect(redirect_uri);
            });

            app.MapGet("/payback/teaser/api/v1/sites/{environment}/locations/{location}/product-types/NEWSAPP", (string environment, int location) =>
            {
                var place = (data.Load("payback")["teaser"][environment] as JsonArray)?.FirstOrDefault(l => (int)l["locationId"] == location) as JsonObject;
                if (place == null)
                {
                    return Results.NotFound();
                }
                var now = DateTime.UtcNow;
                var media = place["media"].AsArray().Where(m => (DateTime)m["activeFrom"] <= now && now <= (DateTime)m["activeTo"]);
                place["media"] = new JsonArray(media.Select(m => m.DeepClone()).ToArray());
                place["generated"] = now;
                return Results.Json(place);
            });
        }

        /// <summary>The OAuth sign-in form for the user of the bearer (401 without one or without a redirect address).</summary>
        private static IResult OAuthPage(string redirect_uri, string bearer, string error)
        {
            if (AccountsRoutes.UserForToken(bearer) == null || string.IsNullOrEmpty(redirect_uri))
            {
                return Results.Unauthorized();
            }
            string action = WebUtility.HtmlEncode($"oauth?redirect_uri={Uri.EscapeDataString(redirect_uri)}&bearer={Uri.EscapeDataString(bearer)}");
            return PaybackPagesRoutes.Html(200, "PAYBACK sign-in", error + $"<form method=\"post\" action=\"{action}\"><input name=\"number\" placeholder=\"PAYBACK number\">"
                + "<input name=\"password\" type=\"password\" placeholder=\"Password\"><button type=\"submit\">Sign in</button></form>");
        }

        /// <summary>The account user of a request with the app's Basic auth and a valid X-Payback-Bearer, else null.</summary>
        private static JsonNode UserOf(HttpRequest request)
        {
            var client = _seed["client"];
            string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(client["user"] + ":" + client["password"]));
            if (request.Headers.Authorization.ToString() != basic)
            {
                return null;
            }
            return AccountsRoutes.UserForToken(request.Headers["X-Payback-Bearer"].ToString());
        }

        /// <summary>Runs a call of a user whose PAYBACK link is valid: 401 without a signed-in user, 422 without a link.</summary>
        private static IResult Linked(HttpRequest request, Func<Link, string, IResult> action)
        {
            var user = UserOf(request);
            if (user == null)
            {
                return Results.Unauthorized();
            }
            string number = (string)user["paybackNumber"];
            if (!_links.TryGetValue((string)user["uuid"], out var link) || link.ExpiresAt <= DateTime.UtcNow || string.IsNullOrEmpty(number))
            {
                return Error(422, "No valid PAYBACK link");
            }
            lock (link)
            {
                return action(link, number);
            }
        }

        private static JsonObject Account(string number)
        {
            return _accounts.GetOrAdd(number, n => _seed["members"][n]?.DeepClone() as JsonObject ?? new JsonObject { ["available"] = 0, ["blocked"] = 0 });
        }

        private static JsonObject Card(string paybackNumber, bool main, bool blocked)
        {
            string prefix = (string)_seed["cardPrefix"];
            return new JsonObject
            {
                ["number"] = prefix + paybackNumber,
                ["mainCard"] = main,
                ["blocked"] = blocked,
                ["numberParts"] = new JsonObject
                {
                    ["countryNumber"] = prefix,
                    ["cardNumber"] = paybackNumber.Substring(0, paybackNumber.Length - 1),
                    ["luhnNumber"] = paybackNumber.Substring(paybackNumber.Length - 1),
                    ["paybackNumber"] = paybackNumber
                }
            };
        }

        private static IResult Error(int code, string message)
        {
            return Results.Json(new { error = new { code, message } }, statusCode: code);
        }
    }
}
