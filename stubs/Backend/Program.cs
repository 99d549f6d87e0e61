// Stand-in for the Selrodex cloud backend and its BFF host: serves the WebAssembly app on the same origin.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
var app = builder.Build();

var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!;
var sessions = new System.Collections.Concurrent.ConcurrentDictionary<string, JsonNode>();
const string Cookie = "bff-session";

app.MapGet("/bff/login", (HttpContext ctx, string? returnUrl) =>
{
    var sid = Guid.NewGuid().ToString("N");
    sessions[sid] = seed["users"]![0]!;
    ctx.Response.Cookies.Append(Cookie, sid, new CookieOptions { HttpOnly = true, SameSite = SameSiteMode.Strict, Path = "/" });
    return Results.Redirect(returnUrl is { Length: > 0 } && returnUrl.StartsWith('/') ? returnUrl : "/");
});
app.MapGet("/bff/user", (HttpContext ctx) =>
{
    if (!ctx.Request.Cookies.TryGetValue(Cookie, out var sid) || !sessions.TryGetValue(sid, out var user)) return Results.Unauthorized();
    var claims = new List<object>
    {
        new { type = "sid", value = sid }, new { type = "sub", value = (string)user["id"]! },
        new { type = "name", value = (string)user["name"]! }, new { type = "email", value = (string)user["email"]! },
        new { type = "tenant_id", value = (string)seed["tenant"]!["id"]! },
    };
    claims.AddRange(user["roles"]!.AsArray().Select(r => (object)new { type = "role", value = (string)r! }));
    return Results.Ok(claims);
});
app.MapGet("/bff/logout", (HttpContext ctx, string? sid, string? returnUrl) =>
{
    if (ctx.Request.Cookies.TryGetValue(Cookie, out var current)) sessions.TryRemove(current, out _);
    ctx.Response.Cookies.Delete(Cookie);
    return Results.Redirect(returnUrl is { Length: > 0 } && returnUrl.StartsWith('/') ? returnUrl : "/");
});

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.MapFallbackToFile("index.html");
app.Run();

public partial class Program { }
