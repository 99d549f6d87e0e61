// Stands in for the content workspace (its search index, thumbnails and suggestions) and the document-link pages the doc-link search reads.
using System.Net;
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>
/// Serves HTTP endpoints under /workspace that read the shared store while holding its Gate lock.
/// Each request first checks the X-Session-Token header against the store's sessions or
/// Store.ReadToken. The handlers build one flat list of documents from drive items and from
/// collection call items, joining each call's notes and captions. The search endpoint filters that
/// list by query words, sorts it by modified time and pages it with from/size, and returns
/// HTML-escaped highlight snippets; a must clause that holds an exists query switches the search
/// from files to calls. Other routes return picture thumbnails, the first 20 user, group or tag
/// suggestions, and an HTML page under /doclink for a file found by its title.
/// </summary>
public static class WorkspaceApi
{
    private record Doc(string Id, string Title, string Author, string Path, string Type, string Modified, string Participants, string Text, DriveItem? File);

    private static IEnumerable<JsonNode> All(JsonNode? n) =>
        n is null ? [] : new[] { n }.Concat(n switch { JsonObject o => o.SelectMany(p => All(p.Value)), JsonArray a => a.SelectMany(All), _ => [] });

    private static bool SessionOk(Store s, HttpContext ctx) =>
        ctx.Request.Headers["X-Session-Token"].ToString() is { Length: > 0 } t && (s.Sessions.ContainsKey(t) || Store.ReadToken(t) != null);

    private static string Kind(DriveItem i) => (i.Meta["file"]?["mimeType"]?.ToString() ?? "").Split('/')[0] switch
    {
        "image" => "Picture", "video" => "Video", "audio" => "Audio", _ => "File"
    };

    private static IEnumerable<Doc> Docs(Store s)
    {
        foreach (var d in s.Drives.Values)
            foreach (var i in d.Items.Values)
            {
                var folder = i.Meta["parentReference"]?["path"]?.ToString().Split(":/").ElementAtOrDefault(1) ?? "";
                var text = i.Meta["file"]?["mimeType"]?.ToString() == "text/plain" && i.Content != null ? System.Text.Encoding.UTF8.GetString(i.Content) : "";
                yield return new(i.Meta.Str("id"), i.Meta.Str("name"), i.Meta["createdBy"]?["user"]?["displayName"]?.ToString() ?? "",
                    $"/{d.Meta.Str("name")}/{folder}/{i.Meta.Str("name")}".Replace("//", "/"), Kind(i), i.Meta.Str("lastModifiedDateTime"), "", text, i);
            }
        foreach (var c in s.Collections.Values)
            foreach (var i in c.Arr("Items").Select(x => x!.AsObject()).Where(x => x.Str("ItemType") is "3" or "Call"))
            {
                var people = c.Strings("SharedWith").Select(s.Name).Prepend(c.Str("Author")).Where(n => n.Length > 0).Distinct();
                var captions = s.Captions.TryGetValue(i.Str("ServerCallId"), out var caps) ? string.Join(' ', caps.Select(x => x.ToJsonString())) : "";
                yield return new(i.Str("Id"), i.Str("GroupCallTopic") is { Length: > 0 } t ? t : i.Str("DisplayName"), i.Str("Author"), $"/{c.Str("Name")}/{i.Str("Id")}",
                    "Audio", i.Str("StartTime") is { Length: > 0 } st ? st : i.Str("CreatedDateTime"), string.Join(", ", people), i.Str("Notes") + " " + captions, null);
            }
    }

    private static List<string> Marked(string text, IEnumerable<string> words)
    {
        var hit = words.FirstOrDefault(w => text.Has(w));
        if (hit is null) return [];
        var at = text.IndexOf(hit, StringComparison.OrdinalIgnoreCase);
        var from = Math.Max(0, at - 60);
        return [WebUtility.HtmlEncode(text[from..at]) + "<em>" + WebUtility.HtmlEncode(text.Substring(at, hit.Length)) + "</em>" + WebUtility.HtmlEncode(text[(at + hit.Length)..Math.Min(text.Length, at + hit.Length + 60)])];
    }

    public static void Map(WebApplication app, Store s)
    {
        var ws = app.MapGroup("/workspace");
        ws.MapPost("/site/es/onsight/_search", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())?.AsObject() ?? new JsonObject();
            lock (s.Gate)
            {
                if (!SessionOk(s, ctx)) return J.Json(new JsonObject { ["error"] = new JsonObject { ["reason"] = "Invalid session token." }, ["status"] = 401 });
                var term = All(b).OfType<JsonObject>().Select(o => o.Get("multi_match")).OfType<JsonObject>().FirstOrDefault()?.Str("query") ?? "";
                var words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.TrimEnd('*')).Where(w => w.Length > 0).ToList();
                var must = All(b).OfType<JsonObject>().Select(o => o.Get("bool") ?? o.Get("__bool")).OfType<JsonObject>().FirstOrDefault()?.Get("must") as JsonArray ?? [];
                var calls = must.Any(m => m is JsonObject o && o.Get("exists") != null);
                var descending = b["sort"]?.ToJsonString().Contains("\"desc\"") == true;
                var hits = Docs(s).Where(d => calls ? d.File is null : d.File != null)
                    .Where(d => words.All(w => $"{d.Title} {d.Author} {d.Participants} {d.Text}".Has(w)));
                var list = (descending ? hits.OrderByDescending(d => d.Modified) : hits.OrderBy(d => d.Modified)).ToList();
                int from = (int?)b["from"] ?? 0, size = (int?)b["size"] ?? 10;
                return J.Json(new JsonObject
                {
                    ["hits"] = new JsonObject
                    {
                        ["total"] = list.Count,
                        ["hits"] = list.Skip(from).Take(size).Select(d => (JsonNode?)new JsonObject
                        {
                            ["_id"] = d.Id,
                            ["_source"] = new JsonObject
                            {
                                ["ecm:uuid"] = d.Id, ["ecm:title"] = d.Title, ["dc:creator"] = d.Author, ["ecm:path"] = d.Path, ["ecm:primaryType"] = d.Type,
                                ["dc:modified"] = d.Modified, ["ls-transcript:participants"] = d.Participants
                            },
                            ["highlight"] = new JsonObject
                            {
                                ["file:content.name"] = Marked(d.Title, words).Select(x => (JsonNode?)x).ToArr(),
                                ["ecm:binarytext"] = Marked(d.Text, words).Select(x => (JsonNode?)x).ToArr()
                            }
                        }).ToArr()
                    }
                });
            }
        });
        ws.MapGet("/api/v1/repo/default/id/{doc}/@rendition/thumbnail", (HttpContext ctx, string doc) =>
        {
            lock (s.Gate)
            {
                if (!SessionOk(s, ctx)) return Results.Unauthorized();
                return Docs(s).FirstOrDefault(d => d.Id == doc)?.File is { Content: not null } f && Kind(f) == "Picture"
                    ? Results.File(f.Content, f.Meta["file"]!["mimeType"]!.ToString()) : Results.NotFound();
            }
        });
        ws.MapPost("/api/v1/automation/{operation}", async (HttpContext ctx, string operation) =>
        {
            var b = await ctx.Request.Body();
            lock (s.Gate)
            {
                if (!SessionOk(s, ctx)) return Results.Unauthorized();
                var term = All(b).OfType<JsonObject>().Select(o => o.Str("querySearchTerm")).FirstOrDefault(t => t.Length > 0) ?? "";
                IEnumerable<(string Id, string Label)> found = operation switch
                {
                    "UserGroup.Suggestion" => s.Users.Select(u => (u.Str("email"), u.Str("displayName"))).Concat(s.Groups.Select(g => (g.Str("externalGroupId"), g.Str("displayName")))),
                    "Tag.Suggestion" => s.Tags.Select(t => t.Str("Name")).Concat(s.Collections.Values.SelectMany(c => c.Strings("Tags"))).Distinct(StringComparer.OrdinalIgnoreCase).Select(t => (t, t)),
                    _ => []
                };
                if (!operation.EndsWith(".Suggestion")) return Results.NotFound();
                return J.Json(found.Where(f => f.Label.Has(term) || f.Id.Has(term)).Take(20).Select(f => (JsonNode?)new JsonObject { ["id"] = f.Id, ["displayLabel"] = f.Label }).ToArr());
            }
        });

        app.MapGet("/doclink/{reference}", (HttpContext ctx, string reference) =>
        {
            lock (s.Gate)
            {
                if (Docs(s).FirstOrDefault(d => d.File != null && d.Title.Equals(reference, StringComparison.OrdinalIgnoreCase)) is not { File: { } f } doc) return Results.NotFound();
                var image = Kind(f) == "Picture" ? f.Meta.Str("webUrl") : "";
                string H(string v) => WebUtility.HtmlEncode(v);
                return Results.Content($"""
                    <!DOCTYPE html><html><head><meta charset="utf-8"><title>{H(doc.Title)}</title>
                    <meta property="og:title" content="{H(doc.Title)}"/>{(image.Length > 0 ? $"\n<meta property=\"og:image\" content=\"{H(image)}\"/>" : "")}
                    </head><body><h1>{H(doc.Title)}</h1><p>{H(doc.Author)}, {H(doc.Modified)}</p><p><a href="{H(f.Meta.Str("webUrl"))}?download=true">Download</a></p></body></html>
                    """, "text/html");
            }
        });
    }
}
