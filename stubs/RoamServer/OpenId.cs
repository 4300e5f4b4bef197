// Part of the Roam server stand-in: stands in for an OpenID Connect sign-in service for the server's users,
// on when the mobile configuration's openIdAuthenticationUrl names an authority (a path such as "/oidc" is
// taken on the server's own address). It serves discovery, its signing key (an RSA key made at start),
// authorize (code flow with PKCE; the user comes from login_hint, ROAM_OIDC_USER or config.json's
// openIdUser, as no one types on its sign-in page), token (code and refresh grants), userinfo and end session.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RoamServer
{
    public class OpenId
    {
        private class Session
        {
            public User User { get; set; }
            public string RefreshToken { get; set; }
        }

        private class Code
        {
            public string Sid { get; set; }
            public string RedirectUri { get; set; }
            public string Challenge { get; set; }
            public string ChallengeMethod { get; set; }
            public string Nonce { get; set; }
            public DateTime Expires { get; set; }
        }

        private readonly RoamData _data;
        private readonly RSA _key = RSA.Create(2048);
        private readonly string _keyId = RoamData.NewId("");
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentDictionary<string, Code> _codes = new ConcurrentDictionary<string, Code>();
        private readonly ConcurrentDictionary<string, (string Sid, DateTime Expires)> _accessTokens = new ConcurrentDictionary<string, (string, DateTime)>();

        public OpenId(RoamData data)
        {
            _data = data;
        }

        private string Configured => (string)_data.Config["mobileConfig"]["openIdAuthenticationUrl"];

        private string ClientId => (string)_data.Config["mobileConfig"]["clientId"];

        private int Lifetime => (int?)_data.Config["openIdTokenLifetime"] ?? 3600;

        /// <summary>
        /// The authority as the app should see it, or the configured value when there is none.
        /// </summary>
        public string Authority(HttpRequest request) =>
            string.IsNullOrWhiteSpace(Configured) ? Configured : new Uri(new Uri($"{request.Scheme}://{request.Host}"), Configured).ToString().TrimEnd('/');

        /// <summary>
        /// The user whose access token this is, while it lasts and its session is open.
        /// </summary>
        public User UserOf(string accessToken) =>
            _accessTokens.TryGetValue(accessToken, out var token) && token.Expires > DateTime.UtcNow && _sessions.TryGetValue(token.Sid, out var session)
                ? session.User
                : null;

        private static string Base64Url(byte[] bytes) => WebEncoders.Base64UrlEncode(bytes);

        private static string NewToken() => Base64Url(RandomNumberGenerator.GetBytes(32));

        private static IResult Json(object value, int status = 200) =>
            Results.Content(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

        private static IResult Error(string error) => Json(new { error }, 400);

        private string Sign(JObject payload)
        {
            var header = new JObject { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = _keyId };
            var content = Base64Url(Encoding.UTF8.GetBytes(header.ToString(Formatting.None))) + "." + Base64Url(Encoding.UTF8.GetBytes(payload.ToString(Formatting.None)));
            return content + "." + Base64Url(_key.SignData(Encoding.ASCII.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// The claims of a token this service signed, or null.
        /// </summary>
        private JObject Verify(string jwt)
        {
            var parts = (jwt ?? "").Split('.');
            try
            {
                return parts.Length == 3 && _key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), WebEncoders.Base64UrlDecode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    ? JObject.Parse(Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(parts[1])))
                    : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A new access token for the session, with an id_token (at_hash, and the nonce of a sign-in).
        /// </summary>
        private IResult Tokens(HttpRequest request, string sid, Session session, string nonce)
        {
            var accessToken = NewToken();
            _accessTokens[accessToken] = (sid, DateTime.UtcNow.AddSeconds(Lifetime));
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // On a refresh grant auth_time is also set to the issue time, whereas OpenID Connect
            // keeps the time of the original sign-in in a refreshed ID token.
            var idToken = new JObject
            {
                ["iss"] = Authority(request),
                ["aud"] = ClientId,
                ["sub"] = session.User.Username,
                ["sid"] = sid,
                ["iat"] = now,
                ["auth_time"] = now,
                ["exp"] = now + Lifetime,
                ["at_hash"] = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(accessToken))[..16])
            };
            if (nonce != null)
            {
                idToken["nonce"] = nonce;
            }
            return Json(new
            {
                access_token = accessToken,
                token_type = "Bearer",
                expires_in = Lifetime,
                refresh_token = session.RefreshToken,
                id_token = Sign(idToken)
            });
        }

        public void Map(WebApplication app)
        {
            if (string.IsNullOrWhiteSpace(Configured))
            {
                return;
            }
            var path = new Uri(new Uri("http://localhost"), Configured).AbsolutePath.TrimEnd('/');

            app.MapGet(path + "/.well-known/openid-configuration", (HttpRequest request) =>
            {
                var authority = Authority(request);
                return Json(new
                {
                    issuer = authority,
                    authorization_endpoint = authority + "/authorize",
                    token_endpoint = authority + "/token",
                    userinfo_endpoint = authority + "/userinfo",
                    end_session_endpoint = authority + "/endsession",
                    jwks_uri = authority + "/jwks",
                    scopes_supported = new[] { "openid", "email", "profile", "offline_access" },
                    response_types_supported = new[] { "code" },
                    response_modes_supported = new[] { "query", "form_post" },
                    grant_types_supported = new[] { "authorization_code", "refresh_token" },
                    subject_types_supported = new[] { "public" },
                    id_token_signing_alg_values_supported = new[] { "RS256" },
                    code_challenge_methods_supported = new[] { "S256", "plain" },
                    token_endpoint_auth_methods_supported = new[] { "none" }
                });
            });

            app.MapGet(path + "/jwks", () =>
            {
                var key = _key.ExportParameters(false);
                return Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = _keyId, n = Base64Url(key.Modulus), e = Base64Url(key.Exponent) } } });
            });

            app.MapGet(path + "/authorize", (HttpRequest request) =>
            {
                var query = request.Query;
                string redirectUri = query["redirect_uri"], state = query["state"];
                // Only client_id, response_type and a non-empty redirect_uri are checked, and
                // scope is never read. The redirect URI is not matched against any registered URI,
                // as OpenID Connect requires. Every sign-in gets an ID token and a refresh token,
                // even without the openid or offline_access scopes.
                if (query["client_id"] != ClientId || query["response_type"] != "code" || string.IsNullOrEmpty(redirectUri))
                {
                    return Results.BadRequest("Unknown client, response type or redirect URI.");
                }
                var name = new[] { (string)query["login_hint"], Environment.GetEnvironmentVariable("ROAM_OIDC_USER"), (string)_data.Config["openIdUser"] }
                    .FirstOrDefault(n => !string.IsNullOrEmpty(n));
                var user = _data.Users.FirstOrDefault(u => u.Username.Equals(name, StringComparison.OrdinalIgnoreCase));
                var answer = new Dictionary<string, string>();
                if (user == null)
                {
                    answer["error"] = "access_denied";
                }
                else
                {
                    var sid = NewToken();
                    _sessions[sid] = new Session { User = user, RefreshToken = NewToken() };
                    answer["code"] = NewToken();
                    _codes[answer["code"]] = new Code
                    {
                        Sid = sid,
                        RedirectUri = redirectUri,
                        Challenge = query["code_challenge"],
                        ChallengeMethod = query["code_challenge_method"],
                        Nonce = query["nonce"],
                        Expires = DateTime.UtcNow.AddMinutes(1)
                    };
                }
                if (state != null)
                {
                    answer["state"] = state;
                }
                if (query["response_mode"] != "form_post")
                {
                    return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, answer));
                }
                // form_post: a page whose form posts the answer to the redirect URI as soon as it loads.
                var inputs = string.Concat(answer.Select(a => $"<input type=\"hidden\" name=\"{a.Key}\" value=\"{WebUtility.HtmlEncode(a.Value)}\"/>"));
                return Results.Content($"<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{WebUtility.HtmlEncode(redirectUri)}\">{inputs}</form></body></html>", "text/html");
            });

            app.MapPost(path + "/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["client_id"] != ClientId)
                {
                    return Error("invalid_client");
                }
                if (form["grant_type"] == "refresh_token")
                {
                    var refreshed = _sessions.FirstOrDefault(s => s.Value.RefreshToken == form["refresh_token"]);
                    return refreshed.Value == null ? Error("invalid_grant") : Tokens(request, refreshed.Key, refreshed.Value, null);
                }
                if (form["grant_type"] != "authorization_code")
                {
                    return Error("unsupported_grant_type");
                }
                string verifier = form["code_verifier"];
                var challenge = verifier == null ? null : Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
                // A code_challenge sent with no method is compared as S256 here, whereas RFC 7636
                // treats a missing method as plain.
                if (!_codes.TryRemove((string)form["code"] ?? "", out var code) || code.Expires < DateTime.UtcNow || code.RedirectUri != form["redirect_uri"]
                    || (code.Challenge != null && code.Challenge != (code.ChallengeMethod == "plain" ? verifier : challenge))
                    || !_sessions.TryGetValue(code.Sid, out var session))
                {
                    return Error("invalid_grant");
                }
                return Tokens(request, code.Sid, session, code.Nonce);
            });

            IResult UserInfo(HttpRequest request)
            {
                var header = (string)request.Headers.Authorization ?? "";
                var user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? UserOf(header[7..].Trim()) : null;
                if (user == null)
                {
                    return Results.Unauthorized();
                }
                var claims = new JObject { ["sub"] = user.Username, ["preferred_username"] = user.Username };
                var claim = (string)_data.Config["mobileConfig"]["usernameClaim"];
                if (!string.IsNullOrEmpty(claim))
                {
                    claims[claim] = user.Username;
                }
                return Results.Content(claims.ToString(Formatting.None), "application/json");
            }
            app.MapGet(path + "/userinfo", UserInfo);
            app.MapPost(path + "/userinfo", UserInfo);

            app.MapGet(path + "/endsession", (HttpRequest request) =>
            {
                // The session of the id_token hint ends, and with it its access and refresh tokens.
                var sid = (string)Verify(request.Query["id_token_hint"])?["sid"];
                if (sid != null && _sessions.TryRemove(sid, out _))
                {
                    foreach (var token in _accessTokens.Where(t => t.Value.Sid == sid))
                    {
                        _accessTokens.TryRemove(token.Key, out _);
                    }
                }
                // post_logout_redirect_uri is followed without being matched to a registered URI,
                // which OpenID Connect logout requires. Without a valid id_token_hint no session
                // ends, yet the reply is the same.
                string redirectUri = request.Query["post_logout_redirect_uri"], state = request.Query["state"];
                if (string.IsNullOrEmpty(redirectUri))
                {
                    return Results.Text("Signed out.");
                }
                return Results.Redirect(state == null ? redirectUri : QueryHelpers.AddQueryString(redirectUri, "state", state));
            });
        }
    }
}
