// Stands in for the Power BI REST API (profiles, workspaces, reports, dashboards, embed tokens) and its embed pages, whose data comes from the in-memory state.
using System.Net;
using System.Security.Claims;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Backend;

public static class PowerBiApi
{
    private static string Origin(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    private static IResult Error(int status, string code) => J.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code } }, status);

    private static IResult With(Store s, HttpContext ctx, Func<JsonObject, List<JsonObject>, IResult> f)
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        lock (s.Gate)
        {
            if (!auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || Store.ReadToken(auth[7..]) is null) return Error(403, "TokenExpired");
            var profile = ctx.Request.Headers["X-PowerBI-profile-id"].ToString();
            if (profile.Length > 0 && !s.PowerBi.Arr("profiles").Any(p => p!.AsObject().Str("id") == profile)) return Error(401, "PowerBINotAuthorizedException");
            var workspaces = s.PowerBi.Arr("workspaces").Select(w => w!.AsObject()).Where(w => profile.Length == 0 || w.Str("profileId") == profile).ToList();
            return f(s.PowerBi, workspaces);
        }
    }

    /// <summary>
    /// Report and dashboard items carry only ids, names, the dataset id and an embedUrl on this
    /// host. The Power BI service also returns fields such as webUrl, and its embed URLs point at
    /// the Power BI service itself.
    /// </summary>
    private static JsonObject Item(HttpContext ctx, JsonObject x, string kind) => kind == "reports"
        ? new() { ["id"] = x.Str("id"), ["name"] = x.Str("name"), ["datasetId"] = x.Str("datasetId"), ["embedUrl"] = $"{Origin(ctx)}/powerbi/reportEmbed?reportId={x.Str("id")}&groupId={x.Str("workspaceId")}" }
        : new() { ["id"] = x.Str("id"), ["displayName"] = x.Str("name"), ["embedUrl"] = $"{Origin(ctx)}/powerbi/dashboardEmbed?dashboardId={x.Str("id")}&groupId={x.Str("workspaceId")}" };

    private static (string[] Columns, IEnumerable<string[]> Rows) Data(Store s, string dataset) => dataset switch
    {
        "collections" => (["Author", "Collections", "Items", "Calls"], s.Collections.Values.GroupBy(c => c.Str("Author")).Select(g => new[]
        {
            g.Key, g.Count().ToString(), g.Sum(c => c.Arr("Items").Count).ToString(), g.Sum(c => c.Arr("Items").Count(i => i!.AsObject().Str("ItemType") is "3" or "Call")).ToString()
        })),
        "ida" => (["User", "Ida chats", "Messages", "Feedback"], s.Users.Select(u => new[]
        {
            u.Str("displayName"), s.IdaChats.Values.Count(c => c.Str("userId") == u.Str("id")).ToString(),
            s.IdaChats.Values.Where(c => c.Str("userId") == u.Str("id")).Sum(c => c.Arr("messages").Count).ToString(), s.Feedback.Values.Count(f => f.Str("modifiedBy") == u.Str("displayName")).ToString()
        })),
        _ => (["Group", "Members", "Active", "Last activity"], s.Groups.Select(g => s.Users.Where(u => s.UserGroupIds(u).Contains(g.Str("externalGroupId"))).ToList() is var m ? new[]
        {
            g.Str("displayName"), m.Count.ToString(), m.Count(u => (int?)u["state"] == 1).ToString(), m.Select(u => u.Str("lastActivityTime")).Max() ?? ""
        } : []))
    };

    public static void Map(WebApplication app, Store s)
    {
        var api = app.MapGroup("/powerbi/v1.0/myorg");
        api.MapGet("/profiles", (HttpContext ctx) => With(s, ctx, (pbi, _) =>
            J.Json(new JsonObject { ["value"] = pbi.Arr("profiles").Select(p => (JsonNode?)new JsonObject { ["id"] = p!.AsObject().Str("id"), ["displayName"] = p.AsObject().Str("displayName") }).ToArr() })));
        api.MapGet("/groups", (HttpContext ctx) => With(s, ctx, (_, workspaces) =>
        {
            // Only a filter of the exact form name eq '...' is accepted here, and any other
            // $filter returns 400 InvalidRequest. The real Groups API also accepts other OData
            // filters, such as contains(name,'x').
            var filter = Regex.Match(ctx.Request.Query["$filter"].ToString(), @"^\s*name\s+eq\s+'((?:[^']|'')*)'\s*$");
            if (ctx.Request.Query["$filter"].Count > 0 && !filter.Success) return Error(400, "InvalidRequest");
            var name = filter.Groups[1].Value.Replace("''", "'");
            return J.Json(new JsonObject
            {
                ["value"] = workspaces.Where(w => !filter.Success || w.Str("name").Equals(name, StringComparison.OrdinalIgnoreCase))
                    .Select(w => (JsonNode?)new JsonObject { ["id"] = w.Str("id"), ["name"] = w.Str("name") }).ToArr()
            });
        }));
        foreach (var kind in new[] { "reports", "dashboards" })
        {
            api.MapGet($"/groups/{{groupId}}/{kind}", (HttpContext ctx, string groupId) => With(s, ctx, (pbi, workspaces) =>
                !workspaces.Any(w => w.Str("id") == groupId) ? Error(404, "ItemNotFound")
                    : J.Json(new JsonObject { ["value"] = pbi.Arr(kind).Select(x => x!.AsObject()).Where(x => x.Str("workspaceId") == groupId).Select(x => (JsonNode?)Item(ctx, x, kind)).ToArr() })));
            api.MapPost($"/groups/{{groupId}}/{kind}/{{id}}/GenerateToken", async (HttpContext ctx, string groupId, string id) =>
            {
                var b = (await ctx.Request.Body())?.AsObject() ?? new JsonObject();
                return With(s, ctx, (pbi, workspaces) =>
                {
                    if (!workspaces.Any(w => w.Str("id") == groupId) || pbi.Arr(kind).FirstOrDefault(x => x!.AsObject().Str("id") == id && x.AsObject().Str("workspaceId") == groupId) is null)
                        return Error(404, "ItemNotFound");
                    var user = b.Arr("identities").Select(i => i!.AsObject().Str("username")).FirstOrDefault() ?? "";
                    var expires = DateTimeOffset.UtcNow.AddHours(1);
                    var tokenId = Guid.NewGuid().ToString();
                    var token = s.Issue(Origin(ctx) + "/powerbi", "powerbi-embed",
                        [new Claim("pbi_item", id), new("pbi_kind", kind), new("username", user), new("access", b.Str("accessLevel") is { Length: > 0 } a ? a : "View"), new("jti", tokenId)], TimeSpan.FromHours(1));
                    return J.Json(new JsonObject { ["token"] = token, ["tokenId"] = tokenId, ["expiration"] = J.Iso(expires) });
                });
            });
        }

        app.MapGet("/powerbi/embed/{id}/data", (HttpContext ctx, string id) =>
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            lock (s.Gate)
            {
                if (!auth.StartsWith("EmbedToken ") || Store.ReadToken(auth[11..])?.FindFirst("pbi_item")?.Value != id) return Error(403, "TokenExpired");
                var item = s.PowerBi.Arr("reports").Concat(s.PowerBi.Arr("dashboards")).Select(x => x!.AsObject()).First(x => x.Str("id") == id);
                var (columns, rows) = Data(s, item.Str("dataset"));
                return J.Json(new JsonObject
                {
                    ["columns"] = columns.Select(c => (JsonNode?)c).ToArr(), ["rows"] = rows.Select(r => (JsonNode?)r.Select(v => (JsonNode?)v).ToArr()).ToArr()
                });
            }
        });
        // The embed page waits for a same-origin postMessage carrying an access token, fetches
        // rows from this host's /powerbi/embed data route and draws them as a plain HTML table. A
        // Power BI embed page instead renders the actual report or dashboard.
        app.MapGet("/powerbi/{page}", (string page, string? reportId, string? dashboardId) =>
        {
            var id = reportId ?? dashboardId ?? "";
            JsonObject? item;
            lock (s.Gate) item = s.PowerBi.Arr(reportId != null ? "reports" : "dashboards").Select(x => x!.AsObject()).FirstOrDefault(x => x.Str("id") == id);
            if (page is not ("reportEmbed" or "dashboardEmbed") || item is null) return Results.NotFound();
            var name = WebUtility.HtmlEncode(item.Str("name"));
            return Results.Content($$"""
                <!DOCTYPE html><html><head><meta charset="utf-8"><title>{{name}}</title>
                <style>body{font-family:sans-serif;margin:16px}table{border-collapse:collapse}td,th{border:1px solid #999;padding:4px 8px}</style></head>
                <body><h2>{{name}}</h2><p id="state">Waiting for the embed token.</p><table id="data"></table>
                <script>
                addEventListener('message', async e => {
                  const token = e.data?.body?.accessToken;
                  if (e.origin !== location.origin || !token) return;
                  const r = await fetch('/powerbi/embed/{{id}}/data', { headers: { Authorization: 'EmbedToken ' + token } });
                  if (!r.ok) { document.getElementById('state').textContent = 'The embed token was refused (' + r.status + ').'; return; }
                  const d = await r.json();
                  document.getElementById('state').textContent = '';
                  const t = document.getElementById('data');
                  t.replaceChildren();
                  [d.columns, ...d.rows].forEach((row, i) => {
                    const tr = t.insertRow();
                    row.forEach(v => { const c = document.createElement(i ? 'td' : 'th'); c.textContent = v; tr.appendChild(c); });
                  });
                });
                </script></body></html>
                """, "text/html");
        });

        app.MapGet("/api/analytics/reports", (HttpContext ctx, string? environment, string? reportType) => SelrodexApi.Locked(s, ctx, _ =>
        {
            var workspaces = s.PowerBi.Arr("workspaces").Select(w => w!.AsObject()).Where(w => string.IsNullOrEmpty(environment) || w.Str("name").Contains($"_{environment}_")).Select(w => w.Str("id")).ToHashSet();
            return J.Json(s.PowerBi.Arr("reports").Concat(s.PowerBi.Arr("dashboards")).Select(x => x!.AsObject())
                .Where(x => workspaces.Contains(x.Str("workspaceId")) && (string.IsNullOrEmpty(reportType) || x.Str("type") == reportType)).Select(x => (JsonNode?)x.Str("name")).ToArr());
        }));
    }
}
