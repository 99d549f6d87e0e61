// Stands in for the Selrodex knowledge collections API (collections, items, calls, summaries, transcripts, uploads, managed metadata, search), its PDF report generator and its image analysis service.
using System.Security.Claims;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend;

/// <summary>
/// Serves knowledge collections as JSON held in the shared Store, behind HTTP routes mapped by Map,
/// plus a report builder and an image prober. Most handlers run their work through
/// SelrodexApi.Locked with the calling user. Handlers that work on one collection go through
/// WithCollection, which answers 404 for an unknown id and 403 when the caller is neither its
/// author nor listed in SharedWith. Call notes, transcript summaries, item metadata, pending calls
/// and upload sessions live in separate Store maps keyed by collection, call or item id. The
/// generatepdf route renders lines with the hand-built Pdf writer, saves the result through
/// GraphApi.AddFile and stores its link in ReportUrl. Vision reads the format and pixel size from a
/// PNG, GIF or JPEG header and builds an analysis result from those values alone.
/// </summary>
public static class KnowledgeApi
{
    private static readonly string[] ItemTypes = ["None", "Image", "Video", "Call", "Chat", "Contact", "Search", "Meeting", "CallRecording", "VideoRecording", "File"];

    public static IEnumerable<JsonObject> Visible(Store s, JsonObject u) => s.Collections.Values.Where(c => CanSee(c, u));

    private static bool CanSee(JsonObject c, JsonObject u) =>
        c.Str("AuthorId") == u.Str("id") || c.Strings("SharedWith").Any(x => x == u.Str("id") || x == u.Str("externalObjectId"));

    public static string Text(JsonObject c) =>
        string.Join(' ', new[] { c.Str("Name"), c.Str("Description"), c.Str("Author") }.Concat(c.Strings("Tags"))
            .Concat(c.Arr("Items").Select(i => i!.AsObject()).SelectMany(i => new[] { i.Str("DisplayName"), i.Str("Notes"), i.Str("GroupCallTopic") }.Concat(i.Strings("Tags")))));

    private static int Type(JsonObject item) => item.Get("ItemType") is JsonValue v && v.TryGetValue<int>(out var n) ? n : Array.IndexOf(ItemTypes, item.Str("ItemType"));

    private static string RefId(JsonObject i) => Type(i) switch { 3 => i.Str("ServerCallId"), 7 => i.Str("MeetingId"), 1 or 8 or 9 or 10 => i.Str("DriveId"), _ => i.Str("Id") };

    private static IResult WithCollection(Store s, HttpContext ctx, string id, Func<JsonObject, JsonObject, IResult> f) => SelrodexApi.Locked(s, ctx, u =>
        !s.Collections.TryGetValue(id, out var c) ? Results.NotFound() : !CanSee(c, u) ? Results.Forbid() : f(c, u));

    private static void Touch(JsonObject c) => c["LastUpdated"] = J.Iso(DateTimeOffset.UtcNow);

    public static void Map(WebApplication app, Store s)
    {
        var kc = app.MapGroup("/knowledgecollections");
        kc.MapGet("/v2/my", (HttpContext ctx, int? pageSize, int? page, bool? authoredOnly, bool? excludeAuthored, string? searchTerm, DateTime? before, DateTime? after, DateTime? startTime) =>
            SelrodexApi.Locked(s, ctx, u =>
            {
                var list = Visible(s, u).Where(c => (authoredOnly != true || c.Str("AuthorId") == u.Str("id")) && (excludeAuthored != true || c.Str("AuthorId") != u.Str("id")))
                    .Where(c => Text(c).Has(searchTerm))
                    .Where(c => !DateTime.TryParse(c.Str("StartTime"), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var t)
                                || (before is null || t < before.Value.ToUniversalTime()) && (after is null || t > after.Value.ToUniversalTime()) && (startTime is null || t >= startTime.Value.ToUniversalTime()))
                    .OrderByDescending(c => c.Str("StartTime")).ToList();
                int size = Math.Max(pageSize ?? 15, 1), p = Math.Max(page ?? 1, 1);
                string Link(int n) => $"/knowledgecollections/v2/my?pageSize={size}&page={n}&authoredOnly={authoredOnly == true}&excludeAuthored={excludeAuthored == true}" +
                                      (searchTerm is null ? "" : "&searchTerm=" + Uri.EscapeDataString(searchTerm)) +
                                      (before is null ? "" : "&before=" + J.Iso(before.Value)) + (after is null ? "" : "&after=" + J.Iso(after.Value)) + (startTime is null ? "" : "&startTime=" + J.Iso(startTime.Value));
                return J.Json(new JsonObject
                {
                    ["KnowledgeCollections"] = list.Skip((p - 1) * size).Take(size).Select(c => (JsonNode?)c).ToArr(), ["TotalCount"] = list.Count, ["RequestedPageSize"] = size,
                    ["NextPage"] = p * size < list.Count ? Link(p + 1) : null, ["PrevPage"] = p > 1 ? Link(p - 1) : null
                });
            }));
        kc.MapGet("/search", (HttpContext ctx, string searchTerm, int? page, int? pageSize) => SelrodexApi.Locked(s, ctx, u =>
        {
            var hits = Visible(s, u).Where(c => Text(c).Has(searchTerm)).OrderByDescending(c => c.Str("LastUpdated")).ToList();
            int size = Math.Max(pageSize ?? 10, 1), p = Math.Max(page ?? 0, 0);
            return J.Json(new JsonObject { ["KnowledgeCollections"] = hits.Skip(p * size).Take(size).Select(c => (JsonNode?)c).ToArr(), ["TotalCount"] = hits.Count });
        }));
        kc.MapGet("/findbyitem", (HttpContext ctx, string itemType, string itemIdentifier) => SelrodexApi.Locked(s, ctx, u =>
        {
            var type = int.TryParse(itemType, out var n) ? n : Array.IndexOf(ItemTypes, itemType);
            var found = Visible(s, u).FirstOrDefault(c => c.Arr("Items").Select(i => i!.AsObject()).Any(i => Type(i) == type && RefId(i) == itemIdentifier));
            return found is null ? Results.NoContent() : J.Json(found.C());
        }));
        kc.MapGet("/pendingcalls/{callId}", (HttpContext ctx, string callId) => SelrodexApi.Locked(s, ctx, _ =>
            s.PendingCalls.TryGetValue(callId, out var id) && s.Collections.TryGetValue(id, out var c) ? J.Json(c.C()) : Results.NoContent()));
        kc.MapPost("/pendingcalls/{callId}", (HttpContext ctx, string callId, string knowledgeCollectionId) => WithCollection(s, ctx, knowledgeCollectionId, (c, _) =>
        {
            s.PendingCalls[callId] = c.Str("Id");
            return Results.Ok();
        }));
        kc.MapPost("", async (HttpContext ctx) =>
        {
            var c = (await ctx.Request.Body())!.AsObject();
            return SelrodexApi.Locked(s, ctx, u =>
            {
                if (c.Str("Id") is not { Length: > 0 }) c.Put("Id", J.NewId());
                if (s.Collections.ContainsKey(c.Str("Id"))) return Results.Conflict();
                c.Put("AuthorId", u.Str("id"));
                c.Put("Author", u.Str("displayName"));
                c.Put("State", 0);
                if (c.Str("StartTime") is not { Length: > 0 }) c.Put("StartTime", J.Iso(DateTimeOffset.UtcNow));
                c.Arr("Items");
                c.Arr("SharedWith");
                Touch(c);
                s.Collections[c.Str("Id")] = c;
                return J.Json(c.C());
            });
        });
        kc.MapGet("/{id}", (HttpContext ctx, string id) => WithCollection(s, ctx, id, (c, _) => J.Json(c.C())));
        kc.MapPut("/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithCollection(s, ctx, id, (c, _) =>
            {
                foreach (var k in new[] { "Name", "Description", "Tags", "State", "Integration", "ReportUrl", "StartTime" })
                    if (b.Get(k) is { } v) c.Put(k, v.C());
                Touch(c);
                return J.Json(c.C());
            });
        });
        kc.MapDelete("/{id}", (HttpContext ctx, string id) => WithCollection(s, ctx, id, (c, u) =>
        {
            if (c.Str("AuthorId") != u.Str("id")) return Results.Forbid();
            s.Collections.Remove(id);
            return Results.NoContent();
        }));
        kc.MapPost("/{id}/collaborators/{userId}", (HttpContext ctx, string id, string userId) => WithCollection(s, ctx, id, (c, _) =>
        {
            if (s.UserById(userId) is null) return Results.NotFound();
            if (!c.Strings("SharedWith").Contains(userId)) c.Arr("SharedWith").Add(userId);
            Touch(c);
            return Results.Ok();
        }));
        kc.MapDelete("/{id}/collaborators/{userId}", (HttpContext ctx, string id, string userId) => WithCollection(s, ctx, id, (c, _) =>
        {
            var list = c.Arr("SharedWith");
            foreach (var x in list.Where(x => x?.ToString() == userId).ToList()) list.Remove(x);
            Touch(c);
            return Results.Ok();
        }));
        kc.MapPost("/{id}/items", async (HttpContext ctx, string id) =>
        {
            var item = (await ctx.Request.Body())!.AsObject();
            return WithCollection(s, ctx, id, (c, u) =>
            {
                if (item.Str("Id") is not { Length: > 0 }) item.Put("Id", J.NewId());
                var items = c.Arr("Items");
                if (items.Any(i => i!.AsObject().Str("Id") == item.Str("Id") || (RefId(i.AsObject()) is { Length: > 0 } r && Type(i.AsObject()) == Type(item) && r == RefId(item))))
                    return Results.Conflict();
                if (item.Str("AuthorId") is not { Length: > 0 }) { item.Put("AuthorId", u.Str("id")); item.Put("Author", u.Str("displayName")); }
                item.Put("CreatedDateTime", J.Iso(DateTimeOffset.UtcNow));
                items.Add(item);
                Touch(c);
                return J.Json(item.C());
            });
        });
        kc.MapPatch("/{id}/items/{itemId}", async (HttpContext ctx, string id, string itemId) =>
        {
            var patch = (await ctx.Request.Body())!.AsObject();
            return WithCollection(s, ctx, id, (c, _) =>
            {
                if (c.Arr("Items").FirstOrDefault(i => i!.AsObject().Str("Id") == itemId) is not JsonObject item) return Results.NotFound();
                foreach (var (k, v) in patch.ToList())
                    if (!Empty(v) && !k.Equals("CreatedDateTime", StringComparison.OrdinalIgnoreCase) && !k.Equals("Id", StringComparison.OrdinalIgnoreCase)) item.Put(k, v!.C());
                Touch(c);
                return J.Json(item.C());
            });
        });
        kc.MapDelete("/{id}/items/{itemId}", (HttpContext ctx, string id, string itemId) => WithCollection(s, ctx, id, (c, _) =>
        {
            var items = c.Arr("Items");
            if (items.FirstOrDefault(i => i!.AsObject().Str("Id") == itemId) is not { } item) return Results.NotFound();
            items.Remove(item);
            s.ItemMetadata.Remove(itemId);
            Touch(c);
            return Results.NoContent();
        }));
        kc.MapGet("/{id}/calls", (HttpContext ctx, string id) => WithCollection(s, ctx, id, (c, _) =>
            J.Json(c.Arr("Items").Select(i => i!.AsObject()).Where(i => Type(i) == 3).Select(i => (JsonNode?)CallDetails(s, c, i)).ToArr())));
        kc.MapGet("/{id}/calls/{callId}/summary", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (c, u) => J.Json(Notes(s, id, callId, u, false))));
        kc.MapPost("/{id}/calls/{callId}/summary/checkout", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (c, u) =>
        {
            var r = Notes(s, id, callId, u, true);
            return r.Bool("Success") ? J.Json(r) : J.Json(r, 423);
        }));
        kc.MapPost("/{id}/calls/{callId}/summary/expire", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (c, u) =>
        {
            var n = NoteState(s, id, callId);
            if (n.Str("lockedBy") == u.Str("id")) n["lockedBy"] = "";
            return J.Json(Notes(s, id, callId, u, false));
        }));
        kc.MapPut("/{id}/calls/{callId}/summary/commit", async (HttpContext ctx, string id, string callId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithCollection(s, ctx, id, (c, u) =>
            {
                var n = NoteState(s, id, callId);
                if (n.Str("lockedBy") is { Length: > 0 } l && l != u.Str("id") && DateTimeOffset.Parse(n.Str("expires")) > DateTimeOffset.UtcNow)
                    return J.Json(Notes(s, id, callId, u, false), 423);
                n["notes"] = b.Str("summary");
                n["lockedBy"] = "";
                foreach (var i in c.Arr("Items").Select(i => i!.AsObject()).Where(i => Type(i) == 3 && i.Str("ServerCallId") == callId)) i.Put("Notes", b.Str("summary"));
                Touch(c);
                return J.Json(c.C());
            });
        });
        kc.MapGet("/{id}/calls/{callId}/transcript", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (_, _) =>
            !s.Captions.TryGetValue(callId, out var caps) ? Results.NotFound() : J.Json(new JsonObject
            {
                ["transcript"] = new JsonObject { ["callId"] = callId, ["transcript"] = caps.Select(x => (JsonNode?)x).ToArr() }, ["lastModified"] = LastCaption(caps)
            })));
        kc.MapGet("/{id}/calls/{callId}/transcript/status", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (_, _) =>
            J.Json(s.Captions.TryGetValue(callId, out var caps) && LastCaption(caps) is { } last ? new JsonObject { ["exists"] = true, ["lastModified"] = last } : new JsonObject { ["exists"] = false })));
        kc.MapGet("/{id}/calls/{callId}/transcript/summary", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (_, _) =>
            Summary(s, id, callId) is { } sum ? J.Json(sum.C()) : Results.NotFound()));
        kc.MapGet("/{id}/calls/{callId}/transcript/summary/status", (HttpContext ctx, string id, string callId) => WithCollection(s, ctx, id, (_, _) =>
            J.Json(Summary(s, id, callId) is { } sum ? new JsonObject { ["exists"] = true, ["lastModified"] = sum.Str("lastModified") } : new JsonObject { ["exists"] = false })));
        kc.MapPut("/{id}/calls/{callId}/transcript/summary", async (HttpContext ctx, string id, string callId) =>
        {
            var lines = (await ctx.Request.Body())!.AsArray();
            return WithCollection(s, ctx, id, (_, _) =>
                J.Json((s.TranscriptSummaries[id + "|" + callId] = new JsonObject { ["summary"] = lines.C(), ["lastModified"] = J.Iso(DateTimeOffset.UtcNow) }).C()));
        });
        kc.MapPost("/{id}/uploadsessions", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithCollection(s, ctx, id, (c, u) => J.Json(Upload(s, ctx, c, b.Str("FileName"), u.Str("displayName"))));
        });
        kc.MapPost("/callsharing/uploadsessions", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            lock (s.Gate)
            {
                var caller = s.Caller(ctx);
                var guest = Store.ReadToken(b.Str("GuestToken"));
                if (caller is null && guest?.FindFirst("serverCallId")?.Value != b.Str("ServerCallId")) return Results.Unauthorized();
                if (CollectionForCall(s, b.Str("ServerCallId")) is not { } c) return Results.NotFound();
                return J.Json(Upload(s, ctx, c, b.Str("FileName"), b.Str("RequestedByDisplayName")));
            }
        });
        kc.MapPost("/callsharing/guesttoken", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return SelrodexApi.Locked(s, ctx, u =>
            {
                if (CollectionForCall(s, b.Str("ServerCallId")) is null) return Results.NotFound();
                return Results.Text(s.Issue($"{ctx.Request.Scheme}://{ctx.Request.Host}/oidc", "callsharing",
                    [new Claim("serverCallId", b.Str("ServerCallId")), new("guestAcsId", b.Str("GuestAcsId")), new("driveId", b.Str("DriveId")), new("grantedBy", u.Str("id")), new("write", b.Bool("CreateAccess").ToString())],
                    TimeSpan.FromHours(4)));
            });
        });
        MapMetadata(kc, s);

        app.MapGet("/generatepdf", (HttpContext ctx, string knowledgeCollectionId, string? knowledgeCaptureDriveId, string? reportGeneratedBy, bool? includeCallSummary) =>
            WithCollection(s, ctx, knowledgeCollectionId, (c, u) =>
            {
                var driveId = !string.IsNullOrEmpty(knowledgeCaptureDriveId) && s.Drives.ContainsKey(knowledgeCaptureDriveId) ? knowledgeCaptureDriveId : KcDrive(s);
                var lines = new List<string> { c.Str("Name"), "", "Description: " + c.Str("Description"), "Author: " + c.Str("Author"), "Started: " + c.Str("StartTime"),
                    "Shared with: " + string.Join(", ", c.Strings("SharedWith").Select(s.Name)), "Tags: " + string.Join(", ", c.Strings("Tags")), "", $"Items ({c.Arr("Items").Count}):" };
                foreach (var i in c.Arr("Items").Select(i => i!.AsObject()))
                {
                    lines.Add($"- [{ItemTypes.ElementAtOrDefault(Type(i))}] {(i.Str("DisplayName") is { Length: > 0 } d ? d : i.Str("Name"))}  by {i.Str("Author")}  {i.Str("CreatedDateTime")}");
                    if (Type(i) == 3)
                    {
                        lines.Add("    Notes: " + NoteState(s, c.Str("Id"), i.Str("ServerCallId")).Str("notes"));
                        if (includeCallSummary == true && Summary(s, c.Str("Id"), i.Str("ServerCallId")) is { } sum)
                            lines.AddRange(sum.Strings("summary").Select(x => "    * " + x));
                    }
                }
                lines.Add("");
                lines.Add($"Report generated by {(string.IsNullOrEmpty(reportGeneratedBy) ? u.Str("displayName") : reportGeneratedBy)} on {DateTimeOffset.UtcNow:u}");
                var name = $"{c.Str("Name")} report {DateTime.UtcNow:yyyy_MM_dd.HH_mm_ss}.pdf";
                var item = GraphApi.AddFile(s, ctx, driveId, c.Str("Id"), name, Pdf(lines), u, "application/pdf");
                c.Put("ReportUrl", item.Meta.Str("webUrl"));
                return J.Json(new JsonObject
                {
                    ["fileName"] = name, ["sharePointUrl"] = item.Meta.Str("webUrl"),
                    ["driveId"] = new JsonObject { ["ItemId"] = item.Meta.Str("id"), ["DriveId"] = driveId }.ToJsonString()
                });
            }));
    }

    private static bool Empty(JsonNode? v) => v switch
    {
        null => true,
        JsonValue x when x.TryGetValue<string>(out var str) => str.Length == 0 || str.StartsWith("0001-01-01"),
        JsonValue x when x.TryGetValue<double>(out var d) => d is 0 or -1,
        JsonValue x when x.TryGetValue<bool>(out var b) => !b,
        JsonArray a => a.Count == 0,
        JsonObject o => o.All(p => Empty(p.Value) || p.Key.Equals("KnowledgeItemId", StringComparison.OrdinalIgnoreCase) || p.Key.Equals("ExpirationDateTime", StringComparison.OrdinalIgnoreCase)),
        _ => false
    };

    private static string KcDrive(Store s) =>
        s.OrgSettings.FirstOrDefault(o => o.Str("key") == "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId")?.Str("value") is { Length: > 0 } d && s.Drives.ContainsKey(d) ? d : s.Drives.Keys.First();

    private static JsonObject? CollectionForCall(Store s, string serverCallId) =>
        s.PendingCalls.TryGetValue(serverCallId, out var id) && s.Collections.TryGetValue(id, out var c) ? c
        : s.Collections.Values.FirstOrDefault(c => c.Arr("Items").Any(i => i!.AsObject().Str("ServerCallId") == serverCallId));

    private static JsonObject Upload(Store s, HttpContext ctx, JsonObject c, string fileName, string author)
    {
        var id = J.NewId();
        var session = new UploadSession { DriveId = KcDrive(s), Folder = c.Str("Id"), Name = fileName, Author = author };
        s.Uploads[id] = session;
        return new JsonObject
        {
            ["UploadSession"] = new JsonObject
            {
                ["UploadUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/graph/upload/{id}", ["ExpirationDateTime"] = J.Iso(session.Expires), ["NextExpectedRanges"] = new JsonArray("0-")
            }
        };
    }

    private static JsonObject NoteState(Store s, string kcId, string callId)
    {
        var key = kcId + "|" + callId;
        if (!s.CallNotes.TryGetValue(key, out var n)) s.CallNotes[key] = n = new JsonObject { ["notes"] = "", ["lockedBy"] = "", ["expires"] = J.Iso(DateTimeOffset.MinValue) };
        return n;
    }

    private static JsonObject Notes(Store s, string kcId, string callId, JsonObject u, bool checkout)
    {
        var n = NoteState(s, kcId, callId);
        var held = n.Str("lockedBy") is { Length: > 0 } l && l != u.Str("id") && DateTimeOffset.Parse(n.Str("expires")) > DateTimeOffset.UtcNow;
        if (checkout && !held)
        {
            n["lockedBy"] = u.Str("id");
            n["expires"] = J.Iso(DateTimeOffset.UtcNow.AddMinutes(5));
        }
        return new JsonObject { ["Success"] = !held, ["LockedByUserId"] = n.Str("lockedBy"), ["EndOfCallNotes"] = n.Str("notes") };
    }

    private static string? LastCaption(List<JsonObject> caps) => caps.Select(c => c.Str("timestamp")).Max();

    private static JsonObject? Summary(Store s, string kcId, string callId)
    {
        if (s.TranscriptSummaries.TryGetValue(kcId + "|" + callId, out var saved)) return saved;
        if (!s.Captions.TryGetValue(callId, out var caps) || caps.Count == 0) return null;
        var lines = caps.GroupBy(c => c.Str("speakerDisplayText")).Select(g =>
        {
            var text = string.Join(' ', g.Select(c => c.Str("spokenText")));
            return (JsonNode?)$"{g.Key} spoke {g.Count()} time(s): {(text.Length > 200 ? text[..200] + "…" : text)}";
        }).ToArr();
        return new JsonObject { ["summary"] = lines, ["lastModified"] = LastCaption(caps) };
    }

    private static JsonObject CallDetails(Store s, JsonObject c, JsonObject call)
    {
        var id = call.Str("ServerCallId");
        var caps = s.Captions.GetValueOrDefault(id) ?? [];
        var events = s.CallEvents.Where(e => e.ToJsonString().Contains(id)).ToList();
        var participants = caps.Select(x => (x.Str("speakerDisplayText"), x.Str("speakerId"))).Append((call.Str("Author"), call.Str("AuthorId")))
            .Concat(events.Select(e => (s.Name(e.Str("ReportedBy")), e.Str("ReportedBy")))).Where(p => p.Item2.Length > 0).DistinctBy(p => p.Item2)
            .Select(p => (JsonNode?)new JsonObject { ["Name"] = p.Item1, ["UserId"] = p.Item2, ["IsTeamsUser"] = p.Item2.StartsWith("8:orgid:") }).ToArr();
        var times = caps.Select(x => x.Str("timestamp")).Append(call.Str("StartTime")).Where(t => t.Length > 0).Order().ToList();
        return new JsonObject
        {
            ["ServerCallId"] = id, ["MeetingId"] = call.Str("GroupCallId"), ["Topic"] = call.Str("GroupCallTopic"), ["StartTime"] = call.Str("StartTime"),
            ["LastActivity"] = times.LastOrDefault() ?? call.Str("StartTime"), ["IsTeamsCall"] = false, ["Participants"] = participants,
            ["EndOfCallNotes"] = NoteState(s, c.Str("Id"), id).Str("notes")
        };
    }

    private static void MapMetadata(RouteGroupBuilder kc, Store s)
    {
        JsonObject Meta(string itemId)
        {
            if (!s.ItemMetadata.TryGetValue(itemId, out var m)) s.ItemMetadata[itemId] = m = new JsonObject { ["categories"] = new JsonObject(), ["tags"] = new JsonArray() };
            return m;
        }
        JsonObject Category(JsonObject cat, IEnumerable<string>? only, string? term) => new()
        {
            ["Id"] = cat.Str("Id"), ["Name"] = cat.Str("Name"), ["Type"] = (int?)cat["Type"] ?? 0,
            ["Values"] = cat.Arr("Values").Select(v => v!.AsObject()).Where(v => (only == null || only.Contains(v.Str("Id"))) && v.Str("Name").Has(term))
                .Select(v => (JsonNode?)new JsonObject { ["Id"] = v.Str("Id"), ["Name"] = v.Str("Name"), ["CategoryId"] = cat.Str("Id"), ["CategoryName"] = cat.Str("Name"), ["IsSaved"] = only != null }).ToArr()
        };
        JsonArray ItemCategories(string itemId) => s.Categories.Select(c => (JsonNode?)Category(c, (Meta(itemId)["categories"]![c.Str("Id")] as JsonArray)?.Select(x => x!.ToString()).ToList() ?? [], null)).ToArr();
        JsonArray ItemTags(string itemId) => Meta(itemId).Arr("tags").Select(t => s.Tags.FirstOrDefault(x => x.Str("Id") == t!.ToString()))
            .OfType<JsonObject>().Select(t => (JsonNode?)new JsonObject { ["Id"] = t.Str("Id"), ["Name"] = t.Str("Name"), ["IsSaved"] = true }).ToArr();
        IResult WithItem(HttpContext ctx, string id, string itemId, Func<IResult> f) => WithCollection(s, ctx, id, (c, _) =>
            c.Arr("Items").Any(i => i!.AsObject().Str("Id") == itemId) ? f() : Results.NotFound());

        const string P = "/{id}/items/{itemId}/managedmetadata";
        kc.MapGet(P + "/categories", (HttpContext ctx, string id, string itemId) => WithItem(ctx, id, itemId, () => J.Json(ItemCategories(itemId))));
        kc.MapGet(P + "/tags", (HttpContext ctx, string id, string itemId) => WithItem(ctx, id, itemId, () => J.Json(ItemTags(itemId))));
        kc.MapGet(P + "/categories/search", (HttpContext ctx, string id, string itemId, string? searchTerm, string? categoryIdsStrArray) => WithItem(ctx, id, itemId, () =>
        {
            var ids = (categoryIdsStrArray ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            return J.Json(s.Categories.Where(c => ids.Length == 0 || ids.Contains(c.Str("Id"))).Select(c => (JsonNode?)Category(c, null, searchTerm)).ToArr());
        }));
        kc.MapGet(P + "/tags/search", (HttpContext ctx, string id, string itemId, string? searchTerm) => WithItem(ctx, id, itemId, () =>
            J.Json(s.Tags.Where(t => t.Str("Name").Has(searchTerm)).Select(t => (JsonNode?)new JsonObject { ["Id"] = t.Str("Id"), ["Name"] = t.Str("Name"), ["IsSaved"] = Meta(itemId).Strings("tags").Contains(t.Str("Id")) }).ToArr())));
        kc.MapPatch(P + "/categories/{categoryId}/values", async (HttpContext ctx, string id, string itemId, string categoryId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithItem(ctx, id, itemId, () =>
            {
                if (s.Categories.FirstOrDefault(c => c.Str("Id") == categoryId) is not { } cat) return Results.NotFound();
                var value = b.Get("CategoryValue")!.AsObject();
                var valueId = value.Str("Id");
                if (!cat.Arr("Values").Any(v => v!.AsObject().Str("Id") == valueId))
                {
                    if (value.Str("Name").Trim() is not { Length: > 0 } name) return J.Json(new JsonObject { ["ResponseCode"] = 1, ["ErrorMessage"] = "Unknown category value." });
                    var known = cat.Arr("Values").Select(v => v!.AsObject()).FirstOrDefault(v => v.Str("Name").Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (known is null) cat.Arr("Values").Add(known = new JsonObject { ["Id"] = J.NewId(), ["Name"] = name });
                    valueId = known.Str("Id");
                }
                var cats = Meta(itemId)["categories"]!.AsObject();
                var chosen = cats[categoryId] as JsonArray ?? (JsonArray)(cats[categoryId] = new JsonArray());
                foreach (var x in chosen.Where(x => x!.ToString() == valueId).ToList()) chosen.Remove(x);
                if (b.Bool("Adding")) chosen.Add(valueId);
                return J.Json(new JsonObject { ["ResponseCode"] = 0, ["Category"] = Category(cat, chosen.Select(x => x!.ToString()).ToList(), null) });
            });
        });
        kc.MapPatch(P + "/tags", async (HttpContext ctx, string id, string itemId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithItem(ctx, id, itemId, () =>
            {
                var tags = Meta(itemId).Arr("tags");
                foreach (var t in b.Arr("TagsToAdd").Select(t => t!.AsObject()))
                {
                    var known = s.Tags.FirstOrDefault(x => x.Str("Id") == t.Str("Id") || x.Str("Name").Equals(t.Str("Name"), StringComparison.OrdinalIgnoreCase));
                    if (known is null) s.Tags.Add(known = new JsonObject { ["Id"] = J.NewId(), ["Name"] = t.Str("Name") });
                    if (!tags.Any(x => x!.ToString() == known.Str("Id"))) tags.Add(known.Str("Id"));
                }
                foreach (var t in b.Arr("TagsToRemove").Select(t => t!.AsObject()))
                    foreach (var x in tags.Where(x => x!.ToString() == t.Str("Id")).ToList()) tags.Remove(x);
                return J.Json(new JsonObject { ["ResponseCode"] = 0, ["Tags"] = ItemTags(itemId) });
            });
        });
        kc.MapPatch(P + "/copy", (HttpContext ctx, string id, string itemId, string sourceItemId, bool includeTags, bool includeCategories) => WithItem(ctx, id, itemId, () =>
        {
            var src = Meta(sourceItemId);
            var dst = Meta(itemId);
            if (includeTags) dst["tags"] = src.Arr("tags").C();
            if (includeCategories) dst["categories"] = src["categories"]!.C();
            return Results.Ok();
        }));
    }

    private static byte[] Pdf(List<string> lines)
    {
        static string Esc(string t) => new string(t.Select(ch => ch < 128 ? ch : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var wrapped = lines.SelectMany(l => l.Length == 0 ? [""] : l.Chunk(95).Select(c => new string(c))).ToList();
        var pages = wrapped.Chunk(50).ToList();
        var objs = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
        var kids = new List<string>();
        foreach (var page in pages)
        {
            var content = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var (l, i) in page.Select((l, i) => (l, i)))
                content.Append(i == 0 && page == pages[0] ? $"/F1 16 Tf ({Esc(l)}) Tj /F1 11 Tf T*\n" : $"({Esc(l)}) Tj T*\n");
            content.Append("ET");
            objs.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            objs.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objs.Count} 0 R >>");
            kids.Add($"{objs.Count} 0 R");
        }
        objs[1] = $"<< /Type /Pages /Kids [{string.Join(' ', kids)}] /Count {kids.Count} >>";
        var sb = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objs.Count; i++)
        {
            offsets.Add(Encoding.ASCII.GetByteCount(sb.ToString()));
            sb.Append($"{i + 1} 0 obj\n{objs[i]}\nendobj\n");
        }
        var xref = Encoding.ASCII.GetByteCount(sb.ToString());
        sb.Append($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n \n");
        sb.Append($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(sb.ToString());
    }
}

public static class Vision
{
    public static (string Format, int Width, int Height) Probe(byte[] d)
    {
        if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
            return ("png", d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23]);
        if (d.Length > 10 && d[0] == 'G' && d[1] == 'I') return ("gif", d[6] | d[7] << 8, d[8] | d[9] << 8);
        if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            for (var i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                var marker = d[i + 1];
                var len = d[i + 2] << 8 | d[i + 3];
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC)
                    return ("jpeg", d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
                i += 2 + len;
            }
        return ("unknown", 0, 0);
    }

    public static JsonObject Analyze(byte[] image)
    {
        var (format, w, h) = Probe(image);
        var shape = w == 0 ? "image" : w > h ? "landscape" : w < h ? "portrait" : "square";
        var megapixels = w * (long)h / 1_000_000.0;
        var tags = new[] { format, shape, megapixels >= 2 ? "high resolution" : "low resolution" }
            .Select(t => (JsonNode?)new JsonObject { ["Name"] = t, ["Confidence"] = 1.0 }).ToArr();
        return new JsonObject
        {
            ["AnalyzeResults"] = new JsonObject
            {
                ["Tags"] = tags, ["Objects"] = new JsonArray(),
                ["Description"] = new JsonObject
                {
                    ["Tags"] = new JsonArray(format, shape),
                    ["Captions"] = new JsonArray(new JsonObject { ["Text"] = $"a {shape} {format} picture of {w} by {h} pixels ({image.Length / 1024} KB)", ["Confidence"] = 1.0 })
                }
            },
            ["OcrResults"] = new JsonObject { ["Status"] = "succeeded", ["RecognitionResults"] = new JsonArray(new JsonObject { ["Page"] = 1, ["Width"] = w, ["Height"] = h, ["Unit"] = "pixel", ["Lines"] = new JsonArray() }) },
            ["BarcodeResults"] = new JsonObject { ["RecognitionResults"] = new JsonArray() }
        };
    }
}
