// Stand-in server: the routes of accounts (Real.MELBENO), the identity service. Users sign up (form, Basic client auth) or
// through a provider (the provider's token stands for the provider account), sign in with the OAuth2 password
// grant, refresh their tokens, read and change themselves (JSON Patch, PUT), keep addresses and delete
// themselves. Users, passwords, tokens (random, expiring) and addresses live in memory. Errors carry the body
// {code, message, description}.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StubServer
{
    public static class AccountsRoutes
    {
        private const string Scim = "/accounts/microservice/scim/users";

        /// <summary>Lifetime of an access token in seconds.</summary>
        public static int TokenSeconds { get; set; } = 3600;

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, string> Clients = new Dictionary<string, string>
        {
            ["shop-android"] = "android-secret", ["shop-ios"] = "ios-secret",
            ["shop-other"] = "other-secret", ["shop-preprod"] = "preprod-secret"
        };
        private static readonly Dictionary<string, JsonObject> Users = new Dictionary<string, JsonObject>();
        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();
        private static readonly Dictionary<string, (string Uuid, DateTime Expires)> AccessTokens = new Dictionary<string, (string, DateTime)>();
        private static readonly Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> Socials = new Dictionary<string, string>();
        private static readonly Dictionary<string, List<JsonObject>> Addresses = new Dictionary<string, List<JsonObject>>();
        private static readonly Dictionary<string, JsonObject> EmailJobs = new Dictionary<string, JsonObject>();
        private static long _accountNumber = 4711000000;

        /// <summary>Password-reset links "mailed" by the recovery route (e-mail, link).</summary>
        public static readonly List<(string Email, string Link)> Mails = new List<(string, string)>();

        public static void MapAccounts(this WebApplication app, SeedData data)
        {
            app.MapPost("/accounts/oauth2/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (Sync)
                {
                    if (!ClientValid(request, form["client_id"], form["client_secret"]))
                        return Error(401, "invalid_client", "unknown client or wrong secret");
                    string uuid;
                    switch ((string)form["grant_type"])
                    {
                        case "password":
                            uuid = FindByEmail(form["username"]);
                            if (uuid == null || !Passwords.TryGetValue(uuid, out var password) || password != form["password"])
                                return Error(401, "invalid_grant", "wrong e-mail or password");
                            break;
                        case "refresh_token":
                            if (!RefreshTokens.Remove(form["refresh_token"].ToString(), out uuid))
                                return Error(401, "invalid_grant", "unknown refresh token");
                            break;
                        default:
                            return Error(400, "unsupported_grant_type", null);
                    }
                    var (access, refresh, _) = Issue(uuid);
                    return Results.Json(new JsonObject
                    {
                        ["access_token"] = access, ["refresh_token"] = refresh, ["token_type"] = "Bearer", ["expires_in"] = TokenSeconds
                    });
                }
            });

            app.MapPost("/accounts/platform/{platform}/users", async (HttpRequest request, string platform) =>
            {
                var form = await request.ReadFormAsync();
                lock (Sync)
                {
                    if (!ClientValid(request, null, null))
                        return Error(401, "invalid_client", "unknown client or wrong secret");
                    string email = form["email"], password = form["password"];
                    if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrEmpty(password))
                        return Error(400, "invalid_request", "e-mail and password are required");
                    if (!bool.TryParse(form["acceptedTerms"], out var accepted) || !accepted)
                        return Error(400, "terms_not_accepted", "the terms must be accepted");
                    if (FindByEmail(email) != null)
                        return Results.Json(new JsonObject
                        {
                            ["response"] = "ERROR",
                            ["errors"] = new JsonObject { ["registerEmail"] = new JsonObject { ["code"] = "409", ["message"] = "e-mail already registered" } }
                        });
                    var uuid = CreateUser(email, form["firstName"], form["lastName"], form["gender"]);
                    Passwords[uuid] = password;
                    return Results.Json(new JsonObject { ["response"] = "OK" });
                }
            });

            app.MapPost("/accounts/rap/{platform}/login", (string platform, JsonObject body) =>
            {
                lock (Sync)
                {
                    var key = SocialKey(body);
                    if (key == null)
                        return Error(400, "invalid_request", "type and accessToken are required");
                    if (!Socials.TryGetValue(key, out var uuid))
                        return Error(428, "registration_required", "the provider account is not registered");
                    var (access, refresh, expires) = Issue(uuid);
                    return Results.Json(new JsonObject
                    {
                        ["accessToken"] = access, ["refreshToken"] = refresh,
                        ["expires"] = new DateTimeOffset(expires).ToUnixTimeSeconds(), ["code"] = 200, ["message"] = "OK"
                    });
                }
            });

            app.MapPost("/accounts/users/register/social", (JsonObject body) =>
            {
                lock (Sync)
                {
                    var key = SocialKey(body);
                    string email = (string)body["email"];
                    if (key == null || string.IsNullOrWhiteSpace(email) || (bool?)body["acceptedTC"] != true)
                        return Error(400, "invalid_request", "type, accessToken, e-mail and accepted terms are required");
                    if (Socials.ContainsKey(key) || FindByEmail(email) != null)
                        return Error(409, "conflict", "account already registered");
                    Socials[key] = CreateUser(email, (string)body["firstName"], (string)body["familyName"], null);
                    return Results.Json(new JsonObject { ["code"] = 201, ["message"] = "Created" }, statusCode: 201);
                }
            });

            app.MapPost(Scim + "/.password-forget", (HttpRequest request, JsonObject body) =>
            {
                lock (Sync)
                {
                    string email = (string)body["email"];
                    if (FindByEmail(email) == null)
                        return Error(404, "not_found", "no account with this e-mail");
                    var link = ((string)request.Headers["X-TOKEN-LINK-TEMPLATE"] ?? "").Replace("{{TOKEN}}", NewToken());
                    Mails.Add((email, link));
                    return Results.Json(new JsonObject { ["email"] = email, ["status"] = "sent" });
                }
            });

            app.MapGet(Scim + "/me", (HttpRequest request) => Me(request, uuid => Results.Json(Users[uuid])));

            // Refit sends "me" + path escaped ("me%2F.emailChangeJob"): one field of the user, or the e-mail change job.
            app.MapGet(Scim + "/{key}", (HttpRequest request, string key) => Me(request, uuid =>
            {
                key = Uri.UnescapeDataString(key);
                if (!key.StartsWith("me/"))
                    return Error(404, "not_found", "unknown resource");
                var path = key.Substring(2);
                JsonNode node = path == "/.emailChangeJob" ? EmailJobs.GetValueOrDefault(uuid) : Pointer(Users[uuid], path, false, out var name)?[name];
                return node == null ? Results.NoContent() : Results.Text(node.ToJsonString(), "application/json");
            }));

            app.MapPatch(Scim + "/me", (HttpRequest request, JsonArray body) => Me(request, uuid => Patch(uuid, body)));

            app.MapPut(Scim + "/me", (HttpRequest request, JsonObject body) => Me(request, uuid =>
            {
                var user = Users[uuid];
                foreach (var fixedField in new[] { "uuid", "accountNumber", "email" })
                    body[fixedField] = user[fixedField]?.DeepClone();
                body["sitePermissions"] ??= user["sitePermissions"].DeepClone();
                Users[uuid] = body;
                return Results.Json(body);
            }));

            app.MapDelete(Scim + "/{uuid}", (HttpRequest request, string uuid) => Me(request, me =>
            {
                if (me != uuid)
                    return Error(403, "forbidden", "only the signed-in user can be deleted");
                Users.Remove(uuid);
                Passwords.Remove(uuid);
                Addresses.Remove(uuid);
                EmailJobs.Remove(uuid);
                foreach (var token in AccessTokens.Where(t => t.Value.Uuid == uuid).Select(t => t.Key).ToList())
                    AccessTokens.Remove(token);
                foreach (var token in RefreshTokens.Where(t => t.Value == uuid).Select(t => t.Key).ToList())
                    RefreshTokens.Remove(token);
                foreach (var social in Socials.Where(t => t.Value == uuid).Select(t => t.Key).ToList())
                    Socials.Remove(social);
                return Results.NoContent();
            }));

            app.MapGet(Scim + "/me/addresses", (HttpRequest request) => Me(request, uuid => Results.Json(new JsonArray(AddressesOf(uuid).Select(a => a.DeepClone()).ToArray()))));

            app.MapPost(Scim + "/me/addresses", (HttpRequest request, JsonObject body) => Me(request, uuid =>
            {
                body["uuid"] = Guid.NewGuid().ToString();
                AddressesOf(uuid).Add(body);
                return Results.Json(body, statusCode: 201);
            }));

            app.MapPut(Scim + "/me/addresses/{id}", (HttpRequest request, string id, JsonObject body) => Me(request, uuid =>
            {
                var list = AddressesOf(uuid);
                var index = list.FindIndex(a => (string)a["uuid"] == id);
                if (index < 0)
                    return Error(404, "not_found", "unknown address");
                body["uuid"] = id;
                list[index] = body;
                return Results.Json(body);
            }));

            app.MapDelete(Scim + "/me/addresses/{id}", (HttpRequest request, string id) => Me(request, uuid =>
                AddressesOf(uuid).RemoveAll(a => (string)a["uuid"] == id) == 0 ? Error(404, "not_found", "unknown address") : Results.NoContent()));
        }

        private static IResult Error(int code, string message, string description)
        {
            return Results.Json(new JsonObject { ["code"] = code, ["message"] = message, ["description"] = description }, statusCode: code);
        }

        /// <summary>Runs the action for the user of the bearer token; an unknown or expired token gives 401.</summary>
        private static IResult Me(HttpRequest request, Func<string, IResult> action)
        {
            string auth = request.Headers.Authorization;
            lock (Sync)
            {
                var uuid = UuidForToken(auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : "");
                return uuid == null ? Error(401, "invalid_token", "unknown or expired token") : action(uuid);
            }
        }

        /// <summary>A copy of the user of a valid access token, else null (other backends, e.g. PAYBACK, ask this).</summary>
        public static JsonObject UserForToken(string token)
        {
            lock (Sync)
            {
                var uuid = UuidForToken(token ?? "");
                return uuid == null ? null : Users[uuid].DeepClone().AsObject();
            }
        }

        /// <summary>Links a PAYBACK number to the user of a valid access token (its paybackNumber and PAYBACK permission), as the PAYBACK backend does; gives the user's id, else null.</summary>
        public static string LinkPayback(string token, string number)
        {
            lock (Sync)
            {
                var uuid = UuidForToken(token ?? "");
                if (uuid != null)
                {
                    Users[uuid]["paybackNumber"] = number;
                    Users[uuid]["sitePermissions"]["payback"] = true;
                }
                return uuid;
            }
        }

        private static string UuidForToken(string token)
        {
            if (!AccessTokens.TryGetValue(token, out var entry) || entry.Expires < DateTime.UtcNow || !Users.ContainsKey(entry.Uuid))
            {
                AccessTokens.Remove(token);
                return null;
            }
            return entry.Uuid;
        }

        /// <summary>Applies JSON Patch operations (add, replace, remove) to a copy of the user, then keeps it.</summary>
        private static IResult Patch(string uuid, JsonArray operations)
        {
            var user = Users[uuid].DeepClone().AsObject();
            string password = null;
            JsonObject emailJob = null;
            foreach (var operation in operations)
            {
                string op = (string)operation?["op"], path = (string)operation?["path"];
                var value = operation?["value"];
                // JSON Patch also defines move, copy and test, but they are refused here with 400.
                if (op != "add" && op != "replace" && op != "remove" || path == null || !path.StartsWith("/"))
                    return Error(400, "invalidSyntax", "op must be add, replace or remove, path a JSON pointer");
                if (path == "/uuid" || path == "/accountNumber" || (path == "/password" || path == "/email") && op == "remove")
                    return Error(400, "mutability", $"{path} cannot be changed this way");
                if (path == "/password")
                {
                    password = value is JsonObject ? (string)value["value"] : (string)value;
                    if (string.IsNullOrEmpty(password))
                        return Error(400, "invalidValue", "empty password");
                    continue;
                }
                if (path == "/email")
                {
                    var email = (string)value;
                    if (email == null || !email.Contains('@') || FindByEmail(email) != null)
                        return Error(400, "invalidValue", "e-mail invalid or already registered");
                    emailJob = new JsonObject { ["email"] = email, ["status"] = "pending" };
                    continue;
                }
                if (path == "/gender" && op != "remove" && (string)value != "m" && (string)value != "w")
                    return Error(400, "invalidValue", "gender is m or w");
                // Unlike JSON Patch, add and replace create any missing objects on the path.
                // Replace also succeeds where the member does not exist, which JSON Patch treats
                // as an error.
                var parent = Pointer(user, path, op != "remove", out var name);
                if (op == "remove")
                {
                    if (parent == null || !parent.Remove(name))
                        return Error(400, "noTarget", $"{path} does not exist");
                }
                else
                    parent[name] = value?.DeepClone();
            }
            Users[uuid] = user;
            if (password != null)
                Passwords[uuid] = password;
            if (emailJob != null)
                EmailJobs[uuid] = emailJob;
            return Results.Json(user);
        }

        /// <summary>The object holding the pointer's last segment (its name is given out), creating objects on the way if asked.</summary>
        private static JsonObject Pointer(JsonObject root, string path, bool create, out string name)
        {
            // The JSON Pointer escapes "~0" and "~1" are not decoded, so a segment holding them
            // names a member with those characters literally.
            var segments = path.Substring(1).Split('/');
            name = segments[^1];
            var node = root;
            foreach (var segment in segments.Take(segments.Length - 1))
            {
                // A segment is always taken as an object member, never as an array index or "-" as
                // in JSON Pointer. With create set, an array on the path is replaced by an empty
                // object.
                if (node[segment] is not JsonObject next)
                {
                    if (!create)
                        return null;
                    node[segment] = next = new JsonObject();
                }
                node = next;
            }
            return node;
        }

        private static bool ClientValid(HttpRequest request, string id, string secret)
        {
            string auth = request.Headers.Authorization;
            if (auth != null && auth.StartsWith("Basic "))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':', 2);
                    (id, secret) = (pair[0], pair.Length > 1 ? pair[1] : null);
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return id != null && Clients.TryGetValue(id, out var known) && known == secret;
        }

        private static string FindByEmail(string email)
        {
            return Users.Values.FirstOrDefault(u => string.Equals((string)u["email"], email?.Trim(), StringComparison.OrdinalIgnoreCase))?["uuid"]?.ToString();
        }

        private static string SocialKey(JsonObject body)
        {
            string type = (string)body["type"], token = (string)body["accessToken"];
            return string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(token) ? null : type.ToLowerInvariant() + ":" + token;
        }

        private static string CreateUser(string email, string givenName, string familyName, string gender)
        {
            var uuid = Guid.NewGuid().ToString();
            Users[uuid] = new JsonObject
            {
                ["uuid"] = uuid, ["email"] = email.Trim().ToLowerInvariant(), ["givenName"] = givenName, ["familyName"] = familyName,
                ["gender"] = gender == "m" || gender == "w" ? gender : null, ["accountNumber"] = (++_accountNumber).ToString(),
                ["sitePermissions"] = new JsonObject { ["payback"] = false, ["digitaleTreue"] = false, ["ebon"] = false, ["family"] = false }
            };
            return uuid;
        }

        private static List<JsonObject> AddressesOf(string uuid)
        {
            return Addresses.TryGetValue(uuid, out var list) ? list : Addresses[uuid] = new List<JsonObject>();
        }

        private static (string Access, string Refresh, DateTime Expires) Issue(string uuid)
        {
            var access = NewToken();
            var refresh = NewToken();
            var expires = DateTime.UtcNow.AddSeconds(TokenSeconds);
            AccessTokens[access] = (uuid, expires);
            RefreshTokens[refresh] = uuid;
            return (access, refresh, expires);
        }

        private static string NewToken()
        {
            return Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        }
    }
}
