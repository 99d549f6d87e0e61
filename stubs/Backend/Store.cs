// Stands in for the Selrodex backend's databases and Microsoft's directory and drive storage: in-memory state seeded from seed.json.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

namespace Backend;

/// <summary>
/// Loads a seed JSON file into in-memory lists and dictionaries of JSON objects that request
/// handlers read and change. The J helpers look up keys without regard to case and write JSON
/// responses, and Store issues and checks HMAC-signed tokens to find the calling user from a
/// session cookie or a bearer header.
/// </summary>
public static class J
{
    public static JsonNode? Get(this JsonObject o, string key) =>
        o.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

    public static string Str(this JsonObject o, string key) =>
        o.Get(key) is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString().Trim('"')) : string.Empty;

    public static bool Bool(this JsonObject o, string key) =>
        o.Get(key) is JsonValue v && (v.TryGetValue<bool>(out var b) ? b : bool.TryParse(v.ToString(), out b) && b);

    public static JsonArray Arr(this JsonObject o, string key)
    {
        if (o.Get(key) is JsonArray a) return a;
        var n = new JsonArray();
        o.Put(key, n);
        return n;
    }

    public static IEnumerable<string> Strings(this JsonObject o, string key) =>
        o.Get(key) is JsonArray a ? a.Select(x => x?.ToString() ?? "") : [];

    public static void Put(this JsonObject o, string key, JsonNode? value)
    {
        var existing = o.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase)).Key;
        o[existing ?? key] = value;
    }

    public static T C<T>(this T n) where T : JsonNode => (T)n.DeepClone();

    public static JsonArray ToArr(this IEnumerable<JsonNode?> items) => new(items.Select(i => i?.DeepClone()).ToArray());

    public static async Task<JsonNode?> Body(this HttpRequest r)
    {
        using var reader = new StreamReader(r.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    public static bool Has(this string? text, string? term) =>
        string.IsNullOrEmpty(term) || (text?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false);

    public static string NewId() => Guid.NewGuid().ToString();

    public static string Iso(DateTimeOffset t) => t.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

    public static IResult Json(JsonNode? n, int status = 200) =>
        Results.Content(n?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);
}

public class DriveItem
{
    public required JsonObject Meta;
    public byte[]? Content;
}

public class Drive
{
    public required JsonObject Meta;
    public Dictionary<string, DriveItem> Items = new();
}

public class UploadSession
{
    public required string DriveId;
    public required string Name;
    public string Folder = "";
    public string Author = "";
    public long Expected;
    public MemoryStream Data = new();
    public DateTimeOffset Expires = DateTimeOffset.UtcNow.AddHours(1);
}

public class Store
{
    public readonly object Gate = new();
    public JsonObject Tenant = new();
    public string SignInUser = "";
    public List<JsonObject> Users = new();
    public List<JsonObject> EntraGroups = new();
    public List<JsonObject> Groups = new();
    public List<JsonObject> Divisions = new();
    public Dictionary<string, List<string>> Favorites = new();
    public Dictionary<string, List<JsonObject>> Messages = new();
    public JsonObject Flags = new();
    public List<JsonObject> OrgSettings = new();
    public JsonObject Flow = new();
    public JsonObject PowerBi = new();
    public Dictionary<string, Drive> Drives = new();
    public Dictionary<string, UploadSession> Uploads = new();
    public Dictionary<string, string> Sessions = new();
    public Dictionary<string, JsonObject> Collections = new();
    public Dictionary<string, string> PendingCalls = new();
    public Dictionary<string, JsonObject> CallNotes = new();
    public Dictionary<string, List<JsonObject>> Captions = new();
    public Dictionary<string, JsonObject> TranscriptSummaries = new();
    public Dictionary<string, JsonObject> ItemMetadata = new();
    public List<JsonObject> Categories = new();
    public List<JsonObject> Tags = new();
    public List<JsonObject> CallEvents = new();
    public Dictionary<string, JsonObject> Meetings = new();
    public Dictionary<string, JsonObject> ApiClients = new();
    public Dictionary<string, JsonObject> PushDevices = new();
    public Dictionary<string, JsonObject> IdaChats = new();
    public Dictionary<string, JsonObject> Feedback = new();
    public Dictionary<string, JsonObject> Sources = new();
    public Dictionary<string, JsonObject> ContainerMaps = new();
    public Dictionary<string, JsonObject> Recordings = new();
    public Dictionary<string, JsonObject> Threads = new();
    public static readonly System.Security.Cryptography.ECDsa WebPushKey = System.Security.Cryptography.ECDsa.Create(System.Security.Cryptography.ECCurve.NamedCurves.nistP256);
    public string WebPushPublicKey = WebPushKey.ExportParameters(false) is var p ? Convert.ToBase64String([0x04, .. p.Q.X!, .. p.Q.Y!]).TrimEnd('=').Replace('+', '-').Replace('/', '_') : "";

    /// <summary>
    /// The signing key is random for each process, so every token issued here stops validating
    /// after a restart, unlike Microsoft identity platform tokens, which are signed with published
    /// RSA keys that outlast any one server.
    /// </summary>
    public static readonly SymmetricSecurityKey Key = new(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// All state lives only in memory, so changes made through handlers are lost when the process
    /// ends, unlike the databases and drive storage it stands in for.
    /// </summary>
    public Store(string seedPath)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        Tenant = seed["tenant"]!.AsObject().C();
        SignInUser = seed["signInUser"]!.ToString();
        Users = List(seed, "users");
        EntraGroups = List(seed, "entraGroups");
        Groups = List(seed, "groups");
        Divisions = List(seed, "divisions");
        Flags = seed["featureFlags"]!.AsObject().C();
        Flow = seed["flow"]!.AsObject().C();
        PowerBi = seed["powerBI"]!.AsObject().C();
        foreach (var s in List(seed, "appSettings"))
        {
            s["groupId"] = "";
            OrgSettings.Add(s);
        }
        foreach (var (k, v) in seed["favorites"]!.AsObject())
            Favorites[k] = v!.AsArray().Select(x => x!.ToString()).ToList();
        foreach (var (k, v) in seed["messages"]!.AsObject())
            Messages[k] = v!.AsArray().Select(m => m!.AsObject().C()).ToList();
        foreach (var u in Users)
        {
            u["userType"] = 1;
            u["state"] = 1;
            u["userPrincipalName"] = u.Str("email");
            u["groupExternalIds"] = EntraGroups.Where(g => g.Strings("members").Contains(u.Str("externalObjectId"))).Select(g => (JsonNode?)g.Str("id")).ToArr();
            u["acsId"] = "8:acs:" + Tenant.Str("id") + "_" + u.Str("id");
        }
        foreach (var d in List(seed, "drives"))
            Drives[d.Str("id")] = new Drive { Meta = d };
        Categories = List(seed, "categories");
        Tags = List(seed, "tags");
        foreach (var d in Divisions)
            d["effectiveId"] = d.Str("id");
    }

    private static List<JsonObject> List(JsonObject seed, string key) =>
        seed[key]!.AsArray().Select(n => n!.AsObject().C()).ToList();

    public JsonObject? UserById(string? id) =>
        Users.FirstOrDefault(u => u.Str("id") == id || u.Str("externalObjectId") == id || u.Str("acsId") == id ||
                                  string.Equals(u.Str("userPrincipalName"), id, StringComparison.OrdinalIgnoreCase));

    public JsonObject? Caller(HttpContext ctx)
    {
        if (ctx.Request.Cookies.TryGetValue(Bff.Cookie, out var sid) && Sessions.TryGetValue(sid, out var uid))
            return UserById(uid);
        var auth = ctx.Request.Headers.Authorization.ToString();
        if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            var principal = ReadToken(auth[7..]);
            var id = principal?.FindFirst("oid")?.Value ?? principal?.FindFirst("sub")?.Value;
            return id is null ? null : UserById(id);
        }
        return null;
    }

    public bool HasAppToken(HttpContext ctx)
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && ReadToken(auth[7..])?.FindFirst("roles") != null;
    }

    public static ClaimsPrincipal? ReadToken(string token)
    {
        try
        {
            return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, new TokenValidationParameters
            {
                IssuerSigningKey = Key, ValidateAudience = false, ValidateIssuer = false
            }, out _);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public string Issue(string issuer, string audience, IEnumerable<Claim> claims, TimeSpan life)
    {
        var token = new JwtSecurityToken(issuer, audience, claims, DateTime.UtcNow, DateTime.UtcNow.Add(life),
            new SigningCredentials(Key, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    public IEnumerable<Claim> UserClaims(JsonObject u) =>
    [
        new("oid", u.Str("externalObjectId")), new("sub", u.Str("id")), new("name", u.Str("displayName")),
        new("email", u.Str("email")), new("preferred_username", u.Str("userPrincipalName")), new("tid", Tenant.Str("azureTenantId")),
        .. u.Strings("roles").Select(r => new Claim("roles", r))
    ];

    public string Name(string userId) => UserById(userId)?.Str("displayName") ?? string.Empty;

    public List<string> UserGroupIds(JsonObject u) => u.Strings("groupExternalIds").ToList();

    public List<JsonObject> GroupsOf(JsonObject u) =>
        Groups.Where(g => UserGroupIds(u).Contains(g.Str("externalGroupId"))).OrderBy(g => (int?)g["stackRank"] ?? 0).ToList();
}
