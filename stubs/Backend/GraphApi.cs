// Stands in for the Microsoft Graph v1.0 subset the client calls: users and photos, $batch, drives and items, upload sessions, search, calendarView, groups and service principals.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Backend;

public static class GraphApi
{
    private static string Origin(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}";

    public static void Map(WebApplication app, Store s)
    {
        app.MapPut("/graph/upload/{id}", async (HttpContext ctx, string id) =>
        {
            using var ms = new MemoryStream();
            await ctx.Request.Body.CopyToAsync(ms);
            var range = Regex.Match(ctx.Request.Headers.ContentRange.ToString(), @"bytes (\d+)-(\d+)/(\d+)");
            lock (s.Gate)
            {
                if (!s.Uploads.TryGetValue(id, out var up) || up.Expires < DateTimeOffset.UtcNow) return Results.NotFound();
                if (!range.Success || long.Parse(range.Groups[1].Value) != up.Data.Length) return Error(416, "invalidRange", "Unexpected range; next expected " + up.Data.Length);
                up.Expected = long.Parse(range.Groups[3].Value);
                up.Data.Write(ms.ToArray());
                if (up.Data.Length < up.Expected)
                    return J.Json(new JsonObject { ["expirationDateTime"] = J.Iso(up.Expires), ["nextExpectedRanges"] = new JsonArray($"{up.Data.Length}-") }, 202);
                s.Uploads.Remove(id);
                var drive = s.Drives[up.DriveId];
                // A finished upload is refused with 409 whenever the folder already holds that
                // name, because the session keeps no conflict behavior; Graph would replace or
                // rename the item if the session asked for that.
                if (drive.Items.Values.Any(i => i.Meta.Str("name").Equals(up.Name, StringComparison.OrdinalIgnoreCase) && i.Meta["parentReference"]!["path"]!.ToString().EndsWith("/" + up.Folder)))
                    return Error(409, "nameAlreadyExists", "An item with the same name already exists.");
                var author = s.Users.FirstOrDefault(u => u.Str("displayName") == up.Author) ?? new JsonObject { ["externalObjectId"] = "", ["displayName"] = up.Author };
                return J.Json(Item(AddFile(s, ctx, up.DriveId, up.Folder, up.Name, up.Data.ToArray(), author, Mime(up.Name)), ctx), 201);
            }
        });
        app.MapDelete("/graph/upload/{id}", (string id) => { lock (s.Gate) return s.Uploads.Remove(id) ? Results.NoContent() : Results.NotFound(); });
        app.MapGet("/drive/{driveId}/{itemId}/{name}", (string driveId, string itemId, bool? download) =>
        {
            lock (s.Gate)
                return Find(s, driveId, itemId) is { Content: not null } i
                    ? Results.File(i.Content, i.Meta["file"]?["mimeType"]?.ToString() ?? "application/octet-stream", download == true ? i.Meta.Str("name") : null)
                    : Results.NotFound();
        });
        foreach (var root in new[] { "/graph/v1.0", "/v1.0" })
            app.MapMethods(root + "/{**rest}", ["GET", "POST", "PATCH", "DELETE", "PUT"], async (HttpContext ctx, string rest) => Handle(s, ctx, rest, Requests(await ctx.Request.Body())));
        app.MapMethods("/graph/drives/{**rest}", ["GET", "POST", "PATCH", "DELETE"], async (HttpContext ctx, string rest) => Handle(s, ctx, "drives/" + rest, await ctx.Request.Body() as JsonObject));
    }

    // A bare array of requests (as a search is posted) is read as {"requests": [...]}.
    private static JsonObject? Requests(JsonNode? body) => body is JsonArray a ? new JsonObject { ["requests"] = a.C() } : body as JsonObject;

    private static IResult Error(int status, string code, string message) =>
        J.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, status);

    private static string Mime(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".gif" => "image/gif", ".mp4" => "video/mp4", ".webm" => "video/webm",
        ".pdf" => "application/pdf", ".txt" => "text/plain", ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document", _ => "application/octet-stream"
    };

    private static readonly byte[] BlankThumbnail = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGMwAAAAMgAxaciY+gAAAABJRU5ErkJggg==");

    private static DriveItem? Find(Store s, string driveId, string itemId) =>
        s.Drives.TryGetValue(driveId, out var d) && d.Items.TryGetValue(itemId, out var i) ? i : null;

    public static DriveItem AddFile(Store s, HttpContext ctx, string driveId, string folder, string name, byte[] content, JsonObject author, string mime)
    {
        var id = "01" + Guid.NewGuid().ToString("N")[..30].ToUpperInvariant();
        var now = J.Iso(DateTimeOffset.UtcNow);
        var by = new JsonObject { ["user"] = new JsonObject { ["id"] = author.Str("externalObjectId"), ["displayName"] = author.Str("displayName"), ["email"] = author.Str("email") } };
        var meta = new JsonObject
        {
            ["id"] = id, ["name"] = name, ["size"] = content.Length, ["createdDateTime"] = now, ["lastModifiedDateTime"] = now,
            ["webUrl"] = $"{Origin(ctx)}/drive/{Uri.EscapeDataString(driveId)}/{id}/{Uri.EscapeDataString(name)}", ["file"] = new JsonObject { ["mimeType"] = mime },
            ["parentReference"] = new JsonObject { ["driveId"] = driveId, ["driveType"] = "documentLibrary", ["path"] = $"/drives/{driveId}/root:/{folder}" },
            ["createdBy"] = by, ["lastModifiedBy"] = by.C()
        };
        var item = new DriveItem { Meta = meta, Content = content };
        s.Drives[driveId].Items[id] = item;
        return item;
    }

    private static JsonObject Item(DriveItem i, HttpContext ctx)
    {
        var o = i.Meta.C();
        o["@microsoft.graph.downloadUrl"] = i.Meta.Str("webUrl") + "?download=true";
        if (i.Meta["file"]?["mimeType"]?.ToString()?.StartsWith("image/") == true && Vision.Probe(i.Content ?? []) is var (_, w, h) && w > 0)
            o["image"] = new JsonObject { ["width"] = w, ["height"] = h };
        return o;
    }

    private static JsonObject GraphUser(JsonObject u) => new()
    {
        ["id"] = u.Str("externalObjectId"), ["displayName"] = u.Str("displayName"), ["givenName"] = u.Str("givenName"), ["surname"] = u.Str("surname"),
        ["mail"] = u.Str("email"), ["userPrincipalName"] = u.Str("userPrincipalName"), ["jobTitle"] = u.Str("jobTitle"), ["userType"] = "Member", ["accountEnabled"] = (int?)u["state"] == 1
    };

    private static IEnumerable<JsonObject> FilterUsers(IEnumerable<JsonObject> users, string? filter)
    {
        // Only startswith clauses are read, and each term is tried against display name, given
        // name, surname and email, whichever property it names, with the terms combined as OR.
        // Disabled users are always dropped, whereas Graph evaluates the whole filter as written
        // and can return disabled accounts.
        var terms = Regex.Matches(filter ?? "", @"startswith\(\w+,\s*'((?:[^']|'')*)'\)").Select(m => m.Groups[1].Value.Replace("''", "'")).Distinct().ToList();
        return users.Where(u => (int?)u["state"] == 1 && (terms.Count == 0 || terms.Any(t =>
            u.Str("displayName").StartsWith(t, StringComparison.OrdinalIgnoreCase) || u.Str("givenName").StartsWith(t, StringComparison.OrdinalIgnoreCase) ||
            u.Str("surname").StartsWith(t, StringComparison.OrdinalIgnoreCase) || u.Str("email").StartsWith(t, StringComparison.OrdinalIgnoreCase))))
            .OrderBy(u => u.Str("displayName"));
    }

    private static IResult UserPage(HttpContext ctx, IEnumerable<JsonObject> users, string self)
    {
        var q = ctx.Request.Query;
        var all = FilterUsers(users, q["$filter"]).ToList();
        int top = int.TryParse(q["$top"], out var t) ? t : 100, skip = int.TryParse(q["$skip"], out var sk) ? sk : 0;
        // @odata.count is always set here, while Graph gives it only when $count=true is
        // requested.
        var page = new JsonObject { ["value"] = all.Skip(skip).Take(top).Select(u => (JsonNode?)GraphUser(u)).ToArr(), ["@odata.count"] = all.Count };
        // The next link pages with $skip, whereas Graph hands back an opaque $skiptoken.
        if (skip + top < all.Count)
            page["@odata.nextLink"] = $"{Origin(ctx)}/v1.0/{self}?$filter={Uri.EscapeDataString(q["$filter"].ToString())}&$top={top}&$skip={skip + top}&$count=true";
        return J.Json(page);
    }

    private static IResult Handle(Store s, HttpContext ctx, string rest, JsonObject? body)
    {
        lock (s.Gate)
        {
            var caller = s.Caller(ctx);
            if (caller is null && !s.HasAppToken(ctx) && Store.ReadToken(ctx.Request.Headers["OnsightNOW-CallContent-GuestToken"].ToString()) is null)
                return Error(401, "InvalidAuthenticationToken", "Access token is empty.");
            return Dispatch(s, ctx, ctx.Request.Method, rest, caller, body);
        }
    }

    private static IResult Dispatch(Store s, HttpContext ctx, string method, string path, JsonObject? caller, JsonObject? body)
    {
        Match m;
        if ((m = Regex.Match(path, @"^(me|users/([^/]+))(/photo/\$value)?$")).Success && method == "GET")
        {
            var u = m.Groups[1].Value == "me" ? caller : s.UserById(Uri.UnescapeDataString(m.Groups[2].Value));
            if (u is null) return Error(404, "Request_ResourceNotFound", "User not found.");
            if (!m.Groups[3].Success) return J.Json(GraphUser(u));
            // The photo is always labeled image/png whatever its bytes are; Graph reports the
            // stored photo's own type.
            return u.Str("photo") is { Length: > 0 } p ? Results.File(Convert.FromBase64String(p), "image/png") : Error(404, "ImageNotFound", "The photo wasn't found.");
        }
        if (path == "users" && method == "GET") return UserPage(ctx, s.Users, "users");
        if ((m = Regex.Match(path, @"^groups/([^/]+)/transitivemembers/microsoft\.graph\.user$", RegexOptions.IgnoreCase)).Success)
            return s.EntraGroups.FirstOrDefault(g => g.Str("id") == m.Groups[1].Value) is { } grp
                ? UserPage(ctx, s.Users.Where(u => grp.Strings("members").Contains(u.Str("externalObjectId"))), path)
                : Error(404, "Request_ResourceNotFound", "Group not found.");
        if ((m = Regex.Match(path, @"^servicePrincipals\(appId='([^']+)'\)(/appRoleAssignedTo)?$")).Success)
        {
            if (m.Groups[1].Value != s.Tenant.Str("applicationId")) return Error(404, "Request_ResourceNotFound", "Service principal not found.");
            var spId = "sp-" + m.Groups[1].Value;
            if (!m.Groups[2].Success) return J.Json(new JsonObject { ["id"] = spId, ["appId"] = m.Groups[1].Value });
            return J.Json(new JsonObject
            {
                ["value"] = s.EntraGroups.Select(g => (JsonNode?)new JsonObject
                {
                    // appRoleId is always the empty GUID, the default access role, rather than any
                    // role defined on the app.
                    ["id"] = "ara-" + g.Str("id"), ["principalId"] = g.Str("id"), ["principalType"] = "Group", ["principalDisplayName"] = g.Str("displayName"),
                    ["resourceId"] = spId, ["resourceDisplayName"] = s.Tenant.Str("name"), ["appRoleId"] = Guid.Empty.ToString()
                }).ToArr()
            });
        }
        if (path == "$batch" && method == "POST")
            return J.Json(new JsonObject
            {
                ["responses"] = body!.Arr("requests").Select(r => r!.AsObject()).Select(r => (JsonNode?)BatchStep(s, ctx, r, caller)).ToArr()
            });
        if (path == "search/query" && method == "POST")
            return J.Json(new JsonObject { ["value"] = body!.Arr("requests").Select(r => (JsonNode?)Search(s, ctx, r!.AsObject(), caller)).ToArr() });
        if (path.Equals("me/calendarView", StringComparison.OrdinalIgnoreCase) && caller != null) return CalendarView(s, ctx, caller);
        if ((m = Regex.Match(path, @"^sites/([^/:]+):/(.*)$")).Success)
            return J.Json(new JsonObject { ["id"] = m.Groups[1].Value + ",site", ["webUrl"] = $"{Origin(ctx)}/{m.Groups[2].Value}", ["name"] = m.Groups[2].Value.Split('/').Last() });
        if (Regex.IsMatch(path, @"^sites/[^/]+/drives$"))
            return J.Json(new JsonObject { ["value"] = s.Drives.Values.Select(d => (JsonNode?)DriveOut(d, ctx)).ToArr() });
        if ((m = Regex.Match(path, @"^(?:sites/[^/]+/)?drives/([^/]+)(/.*)?$")).Success)
        {
            if (!s.Drives.TryGetValue(Uri.UnescapeDataString(m.Groups[1].Value), out var d)) return Error(404, "itemNotFound", "Drive not found.");
            return DriveRequest(s, ctx, method, d, m.Groups[2].Value, caller, body);
        }
        return Error(400, "BadRequest", $"Unsupported request: {method} {path}");
    }

    private static JsonObject DriveOut(Drive d, HttpContext ctx) => new()
    {
        ["id"] = d.Meta.Str("id"), ["name"] = d.Meta.Str("name"), ["driveType"] = "documentLibrary", ["webUrl"] = Origin(ctx) + d.Meta.Str("webUrl")
    };

    private static IResult DriveRequest(Store s, HttpContext ctx, string method, Drive d, string rest, JsonObject? caller, JsonObject? body)
    {
        Match m;
        if (rest == "" && method == "GET") return J.Json(DriveOut(d, ctx));
        if ((m = Regex.Match(rest, @"^/(?:root/)?(?:microsoft\.graph\.)?search\(q='(.*)'\)$")).Success)
        {
            var term = Uri.UnescapeDataString(m.Groups[1].Value).Replace("''", "'");
            var words = term.Split(" OR ", StringSplitOptions.RemoveEmptyEntries);
            // Items match by name only, with the term split on " OR "; Graph also searches file
            // content and metadata.
            var all = d.Items.Values.Where(i => words.Any(w => w == "*" || i.Meta.Str("name").Has(w))).OrderByDescending(i => i.Meta.Str("lastModifiedDateTime")).ToList();
            int top = int.TryParse(ctx.Request.Query["$top"], out var t) ? t : 50, skip = int.TryParse(ctx.Request.Query["$skip"], out var sk) ? sk : 0;
            var page = new JsonObject { ["value"] = all.Skip(skip).Take(top).Select(i => (JsonNode?)Item(i, ctx)).ToArr() };
            if (skip + top < all.Count)
                page["@odata.nextLink"] = $"{Origin(ctx)}/v1.0/drives/{d.Meta.Str("id")}/search(q='{m.Groups[1].Value}')?$top={top}&$skip={skip + top}";
            return J.Json(page);
        }
        if ((m = Regex.Match(rest, @"^/items/root:/(.+):/(?:microsoft\.graph\.)?createUploadSession$")).Success && method == "POST")
        {
            var full = Uri.UnescapeDataString(m.Groups[1].Value);
            if ((body?.Get("item") as JsonObject)?.Str("@microsoft.graph.conflictBehavior") == "fail" &&
                d.Items.Values.Any(i => i.Meta["parentReference"]!["path"]!.ToString().EndsWith(":/" + full[..Math.Max(0, full.LastIndexOf('/'))]) && i.Meta.Str("name").Equals(Path.GetFileName(full), StringComparison.OrdinalIgnoreCase)))
                return Error(409, "nameAlreadyExists", "An item with the same name already exists.");
            var id = J.NewId();
            var author = caller ?? new JsonObject { ["displayName"] = "Application" };
            s.Uploads[id] = new UploadSession { DriveId = d.Meta.Str("id"), Folder = Path.GetDirectoryName(full)?.Replace('\\', '/') ?? "", Name = Path.GetFileName(full), Author = author.Str("displayName") };
            return J.Json(new JsonObject { ["uploadUrl"] = $"{Origin(ctx)}/graph/upload/{id}", ["expirationDateTime"] = J.Iso(DateTimeOffset.UtcNow.AddHours(1)), ["nextExpectedRanges"] = new JsonArray("0-") });
        }
        if (!(m = Regex.Match(rest, @"^/items/([^/]+)(/.*)?$")).Success) return Error(400, "BadRequest", "Unsupported drive request.");
        if (!d.Items.TryGetValue(m.Groups[1].Value, out var item)) return Error(404, "itemNotFound", "The resource could not be found.");
        var sub = m.Groups[2].Value.TrimEnd('/');
        switch (method, sub)
        {
            case ("GET", ""): return J.Json(Item(item, ctx));
            case ("PATCH", ""):
                // Only a rename is applied, and other fields of the patch, such as a new
                // parentReference, are ignored; Graph would move the item.
                var name = body?.Str("name") ?? "";
                if (name.Length == 0) return Error(400, "invalidRequest", "Name is required.");
                if (d.Items.Values.Any(i => i != item && i.Meta.Str("name").Equals(name, StringComparison.OrdinalIgnoreCase) && i.Meta["parentReference"]!["path"]!.ToString() == item.Meta["parentReference"]!["path"]!.ToString()))
                    return Error(409, "nameAlreadyExists", "An item with the same name already exists.");
                item.Meta["name"] = name;
                item.Meta["lastModifiedDateTime"] = J.Iso(DateTimeOffset.UtcNow);
                item.Meta["webUrl"] = $"{Origin(ctx)}/drive/{Uri.EscapeDataString(d.Meta.Str("id"))}/{item.Meta.Str("id")}/{Uri.EscapeDataString(name)}";
                return J.Json(Item(item, ctx));
            case ("DELETE", ""):
                // The item is removed at once, whereas Graph moves a deleted item to the recycle
                // bin.
                d.Items.Remove(item.Meta.Str("id"));
                return Results.NoContent();
            case ("GET", "/content"): return Results.File(item.Content ?? [], item.Meta["file"]?["mimeType"]?.ToString() ?? "application/octet-stream");
            case ("GET", "/webUrl"): return J.Json(new JsonObject { ["value"] = item.Meta.Str("webUrl") });
            case ("POST", "/microsoft.graph.preview"):
                return J.Json(new JsonObject { ["getUrl"] = item.Meta.Str("webUrl"), ["postUrl"] = null, ["postParameters"] = null });
        }
        if ((m = Regex.Match(sub, @"^/thumbnails/0/(\w+)(/content)?$")).Success && method == "GET")
        {
            var mime = item.Meta["file"]?["mimeType"]?.ToString() ?? "";
            // A video's frame is not decoded here: its thumbnail is a blank placeholder image.
            var (thumbnail, thumbnailMime) = mime.StartsWith("video/") ? (BlankThumbnail, "image/png") : (item.Content ?? [], mime);
            if (!thumbnailMime.StartsWith("image/")) return Error(404, "itemNotFound", "No thumbnail for this item.");
            if (m.Groups[2].Success) return Results.File(thumbnail, thumbnailMime);
            // The full image and its own size come back for any size name, whereas Graph returns a
            // scaled thumbnail.
            var (_, w, h) = Vision.Probe(thumbnail);
            return J.Json(new JsonObject
            {
                ["url"] = $"{Origin(ctx)}/graph/v1.0/drives/{d.Meta.Str("id")}/items/{item.Meta.Str("id")}/thumbnails/0/{m.Groups[1].Value}/content", ["width"] = w, ["height"] = h
            });
        }
        return Error(400, "BadRequest", "Unsupported item request.");
    }

    private static JsonObject BatchStep(Store s, HttpContext ctx, JsonObject step, JsonObject? caller)
    {
        var url = step.Str("url").TrimStart('/');
        var q = url.IndexOf('?');
        var path = q < 0 ? url : url[..q];
        // Only user and user-photo GETs are answered inside a batch; any other step gets 404,
        // whereas Graph would run it.
        var m = Regex.Match(path, @"^(me|users/([^/]+))(/photo/\$value)?$");
        var u = !m.Success ? null : m.Groups[1].Value == "me" ? caller : s.UserById(Uri.UnescapeDataString(m.Groups[2].Value));
        if (u is null)
            return new JsonObject { ["id"] = step.Str("id"), ["status"] = 404, ["body"] = new JsonObject { ["error"] = new JsonObject { ["code"] = "Request_ResourceNotFound", ["message"] = "Not found." } } };
        if (!m.Groups[3].Success)
            return new JsonObject { ["id"] = step.Str("id"), ["status"] = 200, ["headers"] = new JsonObject { ["Content-Type"] = "application/json" }, ["body"] = GraphUser(u) };
        return u.Str("photo") is { Length: > 0 } p
            ? new JsonObject { ["id"] = step.Str("id"), ["status"] = 200, ["headers"] = new JsonObject { ["Content-Type"] = "image/png" }, ["body"] = p }
            : new JsonObject { ["id"] = step.Str("id"), ["status"] = 404, ["body"] = new JsonObject { ["error"] = new JsonObject { ["code"] = "ImageNotFound", ["message"] = "The photo wasn't found." } } };
    }

    private static JsonObject Search(Store s, HttpContext ctx, JsonObject request, JsonObject? caller)
    {
        var term = (request.Get("query") as JsonObject)?.Str("queryString") ?? "";
        // Words containing a colon, which KQL uses for property filters, are dropped rather than
        // applied, and driveItems match by name only.
        var words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(w => w != "*" && !w.Contains(':')).ToList();
        int from = (int?)request.Get("from") ?? 0, size = (int?)request.Get("size") ?? 25;
        var types = request.Strings("entityTypes").ToList();
        var hits = new List<JsonObject>();
        if (types.Any(type => type.EndsWith("driveItem", StringComparison.OrdinalIgnoreCase)))
            hits = s.Drives.Values.SelectMany(d => d.Items.Values).Where(i => words.All(w => i.Meta.Str("name").Has(w)))
                .OrderByDescending(i => i.Meta.Str("lastModifiedDateTime")).Select(i => Item(i, ctx)).ToList();
        // Messages are searched in the caller's own mailbox, by subject, preview and sender.
        if (types.Any(type => type.EndsWith("message", StringComparison.OrdinalIgnoreCase)) && caller != null)
            hits = s.Messages.GetValueOrDefault(caller.Str("id"), []).Where(m => words.All(w => $"{m.Str("subject")} {m.Str("bodyPreview")} {m["from"]?["emailAddress"]?["name"]} {m["from"]?["emailAddress"]?["address"]}".Has(w)))
                .OrderByDescending(m => m.Str("receivedDateTime")).Select(m => m.C()).ToList();
        var page = hits.Skip(from).Take(size).Select((h, n) => (JsonNode?)new JsonObject
        {
            ["hitId"] = h.Str("id"), ["rank"] = from + n + 1, ["summary"] = h.Str(h.ContainsKey("subject") ? "bodyPreview" : "name"), ["resource"] = h
        }).ToArr();
        return new JsonObject
        {
            ["searchTerms"] = new JsonArray(words.Select(w => (JsonNode?)w).ToArray()),
            ["hitsContainers"] = new JsonArray(new JsonObject { ["hits"] = page, ["total"] = hits.Count, ["moreResultsAvailable"] = from + size < hits.Count })
        };
    }

    private static IResult CalendarView(Store s, HttpContext ctx, JsonObject u)
    {
        var q = ctx.Request.Query;
        // A missing start or end leaves the window open, whereas Graph rejects a calendarView
        // request that lacks either one.
        DateTimeOffset.TryParse(q["startDateTime"], out var start);
        var end = DateTimeOffset.TryParse(q["endDateTime"], out var e) ? e : DateTimeOffset.MaxValue;
        var events = s.Meetings.Values.Where(m => !m.Bool("Cancelled") &&
                (m.Str("OwnerId") == u.Str("id") || m.Arr("Participants").Any(p => p!.AsObject().Str("UserId") == u.Str("id") || p.AsObject().Str("Email") == u.Str("email"))))
            .Where(m => DateTimeOffset.TryParse(m.Str("StartTime"), out var st) && st <= end && (!DateTimeOffset.TryParse(m.Str("EndTime"), out var en) || en >= start))
            .OrderBy(m => DateTimeOffset.Parse(m.Str("StartTime"))).ToList();
        int top = int.TryParse(q["$top"], out var t) ? t : 10, skip = int.TryParse(q["$skip"], out var sk) ? sk : 0;
        // Times are always given in UTC, and the Prefer outlook.timezone header, which Graph
        // honors, is ignored.
        JsonObject When(string v) => new() { ["dateTime"] = DateTimeOffset.Parse(v).UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), ["timeZone"] = "UTC" };
        var page = new JsonObject
        {
            ["value"] = events.Skip(skip).Take(top).Select(m => (JsonNode?)new JsonObject
            {
                ["id"] = m.Str("Id"), ["subject"] = m.Str("Topic"), ["start"] = When(m.Str("StartTime")),
                ["end"] = When(m.Str("EndTime") is { Length: > 0 } en ? en : m.Str("StartTime")), ["isCancelled"] = false, ["webLink"] = m.Str("JoinUrl"), ["location"] = new JsonObject { ["displayName"] = m.Str("JoinUrl") },
                ["body"] = new JsonObject { ["contentType"] = "text", ["content"] = m.Str("Message") + "\n" + m.Str("JoinUrl") },
                ["onlineMeeting"] = new JsonObject { ["joinUrl"] = m.Str("JoinUrl") },
                ["organizer"] = new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = s.Name(m.Str("OwnerId")), ["address"] = s.UserById(m.Str("OwnerId"))?.Str("email") } },
                ["attendees"] = m.Arr("Participants").Select(p => p!.AsObject()).Select(p => (JsonNode?)new JsonObject
                {
                    ["type"] = "required", ["emailAddress"] = new JsonObject { ["name"] = p.Str("Name") is { Length: > 0 } n ? n : p.Str("Email"), ["address"] = p.Str("Email") is { Length: > 0 } a ? a : s.UserById(p.Str("UserId"))?.Str("email") }
                }).ToArr()
            }).ToArr()
        };
        if (skip + top < events.Count)
            page["@odata.nextLink"] = $"{Origin(ctx)}/v1.0/me/calendarView?startDateTime={Uri.EscapeDataString(q["startDateTime"].ToString())}&endDateTime={Uri.EscapeDataString(q["endDateTime"].ToString())}&$top={top}&$skip={skip + top}";
        return J.Json(page);
    }
}
