// Stand-in server: the PAYBACK web pages that the app's web views (Real.PAYBACK.Integration.UI) load under /payback, plain HTML. A page is
// shown to the account user (Real.MELBENO) of its token. Registration gives the user a new PAYBACK number and calls the
// page's callback with it; e-coupons and e-vouchers (data/paybackpages.json) need a PAYBACK number and are
// activated once per user, and an activated e-voucher page calls OnVoucherActivated. The OAuth page is in
// Payback.cs. State in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace StubServer
{
    public static class PaybackPagesRoutes
    {
        private static readonly ConcurrentDictionary<string, string> _registered = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, DateTime> _activated = new ConcurrentDictionary<string, DateTime>();
        private static long _registrations;
        private static JsonNode _seed;

        public static void MapPaybackPages(this WebApplication app, SeedData data)
        {
            _seed = data.Load("paybackpages");

            app.MapGet("/payback/registration", (string token, string callback) => Page(token, false, user =>
                Html(200, "PAYBACK registration", Button($"registration?token={Uri.EscapeDataString(token)}&callback={Uri.EscapeDataString(callback)}", "Register"))));

            app.MapPost("/payback/registration", (string token, string callback) => Page(token, false, user =>
            {
                if (!Regex.IsMatch(callback, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    return Html(400, "PAYBACK registration", "<p>Unknown callback.</p>");
                }
                if (!string.IsNullOrEmpty((string)user["paybackNumber"]))
                {
                    return Html(409, "PAYBACK registration", "<p>This account already has a PAYBACK number.</p>");
                }
                string number = _registered.GetOrAdd((string)user["uuid"], id => ((long)_seed["registrationNumberBase"] + Interlocked.Increment(ref _registrations)).ToString());
                var result = new JsonObject { ["type"] = "registrationFinished", ["paybackNumber"] = number };
                return Html(200, "PAYBACK registration", $"<p>Your PAYBACK number: {number}</p><script>{callback}({result.ToJsonString()});</script>");
            }));

            app.MapGet("/payback/ecoupons", (string token) => Page(token, true, user => Html(200, "PAYBACK e-coupons", List(user, token, "ecoupons", "ecoupons"))));

            app.MapPost("/payback/ecoupons", (string token, string id) => Page(token, true, user =>
                Activate(user, "ecoupons", id) == null ? Html(404, "PAYBACK e-coupons", "<p>Unknown e-coupon.</p>") : Html(200, "PAYBACK e-coupons", List(user, token, "ecoupons", "ecoupons"))));

            app.MapGet("/payback/evoucher", (string token) => Page(token, true, user => Html(200, "PAYBACK e-vouchers", List(user, token, "evouchers", "evoucher"))));

            app.MapPost("/payback/evoucher", (string token, string id) => Page(token, true, user =>
            {
                bool? activated = Activate(user, "evouchers", id);
                if (activated != true)
                {
                    return Html(activated == null ? 404 : 409, "PAYBACK e-vouchers", activated == null ? "<p>Unknown e-voucher.</p>" : "<p>This e-voucher is already activated.</p>");
                }
                var result = new JsonObject { ["type"] = "voucherActivated", ["data"] = new JsonObject { ["points"] = (int)Item("evouchers", id)["points"] } };
                return Html(200, "PAYBACK e-vouchers", $"<p>E-voucher activated.</p><script>OnVoucherActivated({result.ToJsonString()});</script>");
            }));
        }

        /// <summary>The page of the token's user: 401 without one, 422 when the page needs a PAYBACK number and the user has none.</summary>
        private static IResult Page(string token, bool needsNumber, Func<JsonObject, IResult> page)
        {
            var user = AccountsRoutes.UserForToken(token);
            if (user == null)
            {
                return Html(401, "PAYBACK", "<p>Please sign in again.</p>");
            }
            if (needsNumber && string.IsNullOrEmpty((string)user["paybackNumber"]))
            {
                return Html(422, "PAYBACK", "<p>No PAYBACK account is linked.</p>");
            }
            return page(user);
        }

        private static JsonNode Item(string kind, string id)
        {
            return _seed[kind].AsArray().FirstOrDefault(i => (string)i["id"] == id);
        }

        /// <summary>Activates an e-coupon or e-voucher for the user: true, false when it already was, null when unknown.</summary>
        private static bool? Activate(JsonObject user, string kind, string id)
        {
            if (Item(kind, id) == null)
            {
                return null;
            }
            return _activated.TryAdd($"{user["uuid"]}/{kind}/{id}", DateTime.UtcNow);
        }

        private static string List(JsonObject user, string token, string kind, string path)
        {
            var rows = _seed[kind].AsArray().Select(i =>
            {
                string id = (string)i["id"];
                string text = WebUtility.HtmlEncode((string)i["title"]) + (i["points"] != null ? $" ({i["points"]} points)" : "");
                return _activated.ContainsKey($"{user["uuid"]}/{kind}/{id}")
                    ? $"<li>{text}: activated</li>"
                    : $"<li>{text} {Button($"{path}?token={Uri.EscapeDataString(token)}&id={id}", "Activate")}</li>";
            });
            return "<ul>" + string.Concat(rows) + "</ul>";
        }

        private static string Button(string action, string text)
        {
            return $"<form method=\"post\" action=\"{WebUtility.HtmlEncode(action)}\"><button type=\"submit\">{text}</button></form>";
        }

        internal static IResult Html(int status, string title, string body)
        {
            return Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html", Encoding.UTF8, status);
        }
    }
}
