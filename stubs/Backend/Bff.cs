// Stands in for the BFF sign-in host (bff/login, bff/user, bff/token, bff/logout), its identity provider (OIDC for the Microsoft and Flow sign-ins) and its token endpoints.
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend;

public static class Bff
{
    public const string Cookie = "bff.session";
    private const string Claims = "http://onsight.selrodex.com/claims/";
    private static readonly Dictionary<string, JsonObject> Codes = new();
    private static readonly Dictionary<string, JsonObject> Refresh = new();
    private static readonly Dictionary<string, JsonObject> Logins = new();
    private static readonly Dictionary<string, string> Tokens = new();
    private static readonly Dictionary<string, string> IdpSessions = new();
    private const string IdpCookie = "idp.session";
    private const string SignedOutCookie = "idp.signedout";

    private static string Origin(HttpRequest r) => $"{r.Scheme}://{r.Host}";

    public static void Map(WebApplication app, Store s)
    {
        app.MapGet("/bff/login", (HttpContext ctx, string? returnUrl, string? user, string? prompt) =>
        {
            lock (s.Gate)
            {
                var signedIn = ctx.Request.Cookies.TryGetValue(Cookie, out var current) && s.Sessions.ContainsKey(current);
                var idpUser = ctx.Request.Cookies.TryGetValue(IdpCookie, out var idp) && IdpSessions.TryGetValue(idp, out var known) ? known : null;
                if (prompt == "none" && !signedIn && idpUser is null)
                    return Results.Redirect(Local(returnUrl) + (Local(returnUrl).Contains('?') ? "&" : "?") + "error=login_required");
                if (signedIn && (prompt == "none" || user is null)) return Results.Redirect(Local(returnUrl));
                if (!signedIn && idpUser is null && user is null && ctx.Request.Cookies.ContainsKey(SignedOutCookie))
                    return Results.Content("<!DOCTYPE html><html><head><link rel=\"icon\" href=\"data:,\"/></head><body><h3>Sign in</h3><form action=\"/bff/login\"><input type=\"hidden\" name=\"returnUrl\" value=\"" + System.Net.WebUtility.HtmlEncode(Local(returnUrl)) + "\"/><select name=\"user\">" +
                        string.Concat(s.Users.Select(x => $"<option value=\"{x.Str("id")}\">{System.Net.WebUtility.HtmlEncode(x.Str("displayName"))}</option>")) + "</select> <button id=\"signIn\">Sign in</button></form></body></html>", "text/html");
                ctx.Response.Cookies.Delete(SignedOutCookie);
                // The signed-in user comes from the user query value, the identity-provider cookie
                // or the store's default user. No password or other credential is asked for,
                // whereas a real identity provider authenticates the person before it starts a
                // session.
                var u = s.UserById(prompt == "none" ? idpUser : user ?? idpUser ?? s.SignInUser) ?? s.Users[0];
                if (idpUser != u.Str("id"))
                {
                    idp = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                    IdpSessions[idp] = u.Str("id");
                    ctx.Response.Cookies.Append(IdpCookie, idp, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });
                }
                var sid = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                s.Sessions[sid] = u.Str("id");
                u["lastActivityTime"] = J.Iso(DateTimeOffset.UtcNow);
                ctx.Response.Cookies.Append(Cookie, sid, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });
            }
            return Results.Redirect(Local(returnUrl));
        });

        app.MapGet("/bff/token", (HttpContext ctx) =>
        {
            if (ctx.Request.Headers["X-CSRF"] != "1") return Results.Unauthorized();
            lock (s.Gate)
            {
                if (!ctx.Request.Cookies.TryGetValue(Cookie, out var sid) || !s.Sessions.TryGetValue(sid, out var uid) || s.UserById(uid) is not { } u)
                    return Results.Unauthorized();
                if (!Tokens.TryGetValue(sid, out var t) || Store.ReadToken(t)?.FindFirst("exp") is not { } exp || long.Parse(exp.Value) < DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds())
                    Tokens[sid] = t = s.Issue(Origin(ctx.Request) + "/oidc", Origin(ctx.Request) + "/api", [.. s.UserClaims(u), new("sid", sid)], TimeSpan.FromHours(1));
                return Results.Json(new { access_token = t });
            }
        });

        app.MapGet("/bff/user", (HttpContext ctx) =>
        {
            if (ctx.Request.Headers["X-CSRF"] != "1") return Results.Unauthorized();
            lock (s.Gate)
            {
                if (!ctx.Request.Cookies.TryGetValue(Cookie, out var sid) || !s.Sessions.TryGetValue(sid, out var uid) || s.UserById(uid) is not { } u)
                    return Results.Unauthorized();
                return J.Json(UserClaims(s, u, sid, Origin(ctx.Request)));
            }
        });

        app.MapGet("/bff/logout", (HttpContext ctx, string? sid, string? returnUrl) =>
        {
            lock (s.Gate)
            {
                if (ctx.Request.Cookies.TryGetValue(Cookie, out var current) && s.Sessions.ContainsKey(current))
                {
                    if (sid != current) return Results.BadRequest("Invalid session id.");
                    s.Sessions.Remove(current);
                    Tokens.Remove(current);
                    Logins.Remove(current);
                }
                if (ctx.Request.Cookies.TryGetValue(IdpCookie, out var idp)) IdpSessions.Remove(idp);
            }
            ctx.Response.Cookies.Delete(Cookie);
            ctx.Response.Cookies.Delete(IdpCookie);
            ctx.Response.Cookies.Append(SignedOutCookie, "1", new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Lax, Path = "/" });
            return Results.Redirect(Local(returnUrl));
        });

        app.MapGet("/permissions/consent", (HttpContext ctx, string? scope) =>
        {
            lock (s.Gate)
            {
                if (s.Caller(ctx) is null) return Results.Redirect("/bff/login?returnUrl=" + Uri.EscapeDataString(ctx.Request.Path + ctx.Request.QueryString));
                var granted = s.Tenant.Arr("appPermissions");
                var scopes = s.Tenant.Str("defaultIdpIncrementalScope").Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                foreach (var sc in (scope ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!granted.Any(g => g?.ToString() == sc)) granted.Add(sc);
                    if (!scopes.Contains(sc)) scopes.Add(sc);
                }
                s.Tenant["defaultIdpIncrementalScope"] = string.Join(' ', scopes);
            }
            return Results.Redirect("/");
        });

        app.MapPost("/api/tokens/entraclient/token", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var roles = s.Tenant.Strings("appPermissions").Select(r => new Claim("roles", r));
                return Results.Text(s.Issue(Origin(ctx.Request) + "/oidc", Origin(ctx.Request) + "/graph",
                    [new("tid", s.Tenant.Str("azureTenantId")), new("appid", s.Tenant.Str("applicationId")), .. roles], TimeSpan.FromHours(1)));
            }
        });

        app.MapPost("/api/AzureSpeech/token", (HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                if (s.Caller(ctx) is not { } u) return Results.Unauthorized();
                return Results.Text(s.Issue(Origin(ctx.Request) + "/oidc", "speech", [new("sub", u.Str("id")), new("region", "local")], TimeSpan.FromMinutes(10)));
            }
        });

        var oidc = app.MapGroup("/oidc");
        // This stub offers only HS256, and its /jwks key set is always empty. OpenID Connect
        // discovery, by contrast, requires RS256 among the signing algorithms, and a jwks endpoint
        // publishes the keys that verify the provider's tokens.
        oidc.MapGet("/.well-known/openid-configuration", (HttpContext ctx) =>
        {
            var b = Origin(ctx.Request) + "/oidc";
            return Results.Json(new
            {
                issuer = b, authorization_endpoint = b + "/authorize", token_endpoint = b + "/token", userinfo_endpoint = b + "/userinfo",
                end_session_endpoint = b + "/endsession", jwks_uri = b + "/jwks", response_types_supported = new[] { "code" },
                subject_types_supported = new[] { "public" }, id_token_signing_alg_values_supported = new[] { "HS256" },
                code_challenge_methods_supported = new[] { "S256" }, grant_types_supported = new[] { "authorization_code", "refresh_token" }
            });
        });
        oidc.MapGet("/jwks", () => Results.Json(new { keys = Array.Empty<object>() }));
        // Any redirect_uri and client_id are accepted here, and response_type is not checked,
        // whereas an OpenID Connect provider only redirects to a URI registered for that client.
        oidc.MapGet("/authorize", (HttpContext ctx, string redirect_uri, string? state, string? nonce, string? code_challenge, string? scope, string client_id, string? prompt) =>
        {
            lock (s.Gate)
            {
                if (s.Caller(ctx) is not { } u)
                    return Results.Redirect(prompt == "none" ? $"{redirect_uri}{(redirect_uri.Contains('?') ? "&" : "?")}error=login_required&state={Uri.EscapeDataString(state ?? "")}"
                        : "/bff/login?returnUrl=" + Uri.EscapeDataString(ctx.Request.Path + ctx.Request.QueryString));
                var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                Codes[code] = new JsonObject
                {
                    ["user"] = u.Str("id"), ["nonce"] = nonce, ["challenge"] = code_challenge, ["scope"] = scope ?? "openid", ["client"] = client_id, ["redirect"] = redirect_uri
                };
                var sep = redirect_uri.Contains('?') ? "&" : "?";
                return Results.Redirect($"{redirect_uri}{sep}code={code}&state={Uri.EscapeDataString(state ?? "")}&scope={Uri.EscapeDataString(scope ?? "")}");
            }
        });
        oidc.MapPost("/token", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            lock (s.Gate)
            {
                JsonObject? grant = null;
                // A code is redeemed without comparing the redirect_uri or client_id it was issued
                // for, a match OAuth 2.0 requires for the redirect_uri; only the PKCE challenge,
                // when one was sent, is compared.
                if (form["grant_type"] == "authorization_code" && Codes.Remove(form["code"].ToString(), out grant))
                {
                    var verifier = form["code_verifier"].ToString();
                    var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                    if (grant.Str("challenge") is { Length: > 0 } c && c != challenge) grant = null;
                }
                else if (form["grant_type"] == "refresh_token" && Refresh.Remove(form["refresh_token"].ToString(), out grant))
                    grant["nonce"] = null;
                if (grant is null || s.UserById(grant.Str("user")) is not { } u)
                    return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                var iss = Origin(ctx.Request) + "/oidc";
                var rt = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                Refresh[rt] = grant;
                var idClaims = s.UserClaims(u).ToList();
                if (grant.Str("nonce") is { Length: > 0 } n) idClaims.Add(new("nonce", n));
                return Results.Json(new
                {
                    access_token = s.Issue(iss, Origin(ctx.Request) + "/graph", [.. s.UserClaims(u), new("scp", grant.Str("scope"))], TimeSpan.FromHours(1)),
                    id_token = s.Issue(iss, grant.Str("client"), idClaims, TimeSpan.FromHours(1)),
                    refresh_token = rt, token_type = "Bearer", expires_in = 3600, scope = grant.Str("scope")
                });
            }
        });
        oidc.MapGet("/userinfo", (HttpContext ctx) =>
        {
            lock (s.Gate)
                return s.Caller(ctx) is { } u
                    ? Results.Json(new { sub = u.Str("id"), name = u.Str("displayName"), email = u.Str("email"), given_name = u.Str("givenName"), family_name = u.Str("surname") })
                    : Results.Unauthorized();
        });
        // Ending the session here only redirects: no identity-provider session or cookie is
        // cleared, and the post-logout URI is not checked against registered ones, unlike OpenID
        // Connect RP-initiated logout.
        oidc.MapGet("/endsession", (string? post_logout_redirect_uri, string? state) =>
            Results.Redirect(string.IsNullOrEmpty(post_logout_redirect_uri) ? "/" : post_logout_redirect_uri + (state is null ? "" : (post_logout_redirect_uri.Contains('?') ? "&" : "?") + "state=" + Uri.EscapeDataString(state))));
    }

    private static string Local(string? url) => !string.IsNullOrEmpty(url) && url.StartsWith('/') && !url.StartsWith("//") ? url : "/";

    private static JsonArray UserClaims(Store s, JsonObject u, string sid, string origin)
    {
        // The session lifetime claim is fixed at 3600 seconds here, whereas a BFF host reports the
        // seconds left in the current session.
        var list = new List<(string, string)>
        {
            ("sid", sid), ("sub", u.Str("id")), ("name", u.Str("displayName")), ("given_name", u.Str("givenName")),
            ("family_name", u.Str("surname")), ("email", u.Str("email")), ("tenant_id", s.Tenant.Str("id")),
            (Claims + "tenant_name", s.Tenant.Str("name")), (Claims + "tenant_identifier", s.Tenant.Str("identifier")),
            ("bff:logout_url", "/bff/logout?sid=" + sid), ("bff:session_expires_in", "3600")
        };
        list.AddRange(u.Strings("roles").Select(r => ("role", r)));
        var groups = s.GroupsOf(u);
        list.AddRange(groups.Select(g => (Claims + "group", g.Str("id"))));
        list.AddRange(groups.SelectMany(g => g.Strings("visibleGroupIds")).Distinct().Select(g => (Claims + "visible_ext_group", g)));
        list.AddRange(s.Divisions.Where(d => d.Strings("externalGroupIds").Intersect(s.UserGroupIds(u)).Any())
            .Select(d => (Claims + "team_ext_group", d.Str("id"))));
        list.Add((Claims + "external_login", ExternalLogin(s, u, sid, origin).ToJsonString()));
        return list.Select(c => (JsonNode?)new JsonObject { ["type"] = c.Item1, ["value"] = c.Item2 }).ToArr();
    }

    private static JsonObject ExternalLogin(Store s, JsonObject u, string sid, string origin)
    {
        var scope = "openid profile offline_access " + s.Tenant.Str("defaultIdpIncrementalScope");
        if (Logins.TryGetValue(sid, out var cached) && DateTimeOffset.Parse(cached.Str("ExpiresAt")) > DateTimeOffset.UtcNow.AddMinutes(5) && cached.Str("Scope").Length >= scope.Length)
            return cached;
        var iss = origin + "/oidc";
        var rt = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        Refresh[rt] = new JsonObject { ["user"] = u.Str("id"), ["scope"] = scope, ["client"] = s.Tenant.Str("applicationId") };
        var login = new JsonObject
        {
            ["Provider"] = "Microsoft", ["Authority"] = iss, ["ApplicationId"] = s.Tenant.Str("applicationId"), ["TenantId"] = s.Tenant.Str("azureTenantId"),
            ["ObjectId"] = u.Str("externalObjectId"), ["Scope"] = string.Join(' ', scope.Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct()),
            ["AccessToken"] = s.Issue(iss, origin + "/graph", [.. s.UserClaims(u), new("scp", scope)], TimeSpan.FromHours(1)),
            ["IdToken"] = s.Issue(iss, s.Tenant.Str("applicationId"), s.UserClaims(u), TimeSpan.FromHours(1)),
            ["RefreshToken"] = rt, ["ExpiresAt"] = J.Iso(DateTimeOffset.UtcNow.AddHours(1))
        };
        return Logins[sid] = login;
    }
}
