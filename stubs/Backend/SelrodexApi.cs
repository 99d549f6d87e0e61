// Stands in for the Selrodex cloud APIs: app configuration, licences, users, contacts, groups, teams, tenant, meetings, API clients, push, Ida, search, vision, recording, captions and their translation, timestamps, call container maps, call events and Flow.
using System.Text.Json.Nodes;

namespace Backend;

public static class SelrodexApi
{
    public static void Map(WebApplication app, Store s)
    {
        var api = app.MapGroup("/api");

        api.MapGet("/AppSettings", (HttpContext ctx) => Locked(s, ctx, u => J.Json(Effective(s, u))));
        api.MapGet("/AppSettings/groups", (HttpContext ctx) => Locked(s, ctx, _ => J.Json(s.OrgSettings.ToArr())));
        api.MapPost("/AppSettings", async (HttpContext ctx) =>
        {
            var body = (await ctx.Request.Body())?.AsArray() ?? [];
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (body.Any(b => b!.AsObject().Str("key") == "Licenses")) return Results.StatusCode(403);
                foreach (var b in body.Select(x => x!.AsObject()))
                {
                    s.OrgSettings.RemoveAll(o => o.Str("key") == b.Str("key"));
                    if (b.Get("value") is not null) s.OrgSettings.Add(new JsonObject { ["key"] = b.Str("key"), ["value"] = b.Str("value"), ["groupId"] = "" });
                }
                return J.Json(Effective(s, u));
            });
        });
        api.MapGet("/AppSettings/groups/{groupId}", (HttpContext ctx, string groupId) => Locked(s, ctx, _ =>
            s.Groups.FirstOrDefault(g => g.Str("id") == groupId) is { } g ? J.Json(g.Arr("groupSettings").C()) : Results.NotFound()));
        api.MapPatch("/AppSettings/groups/{groupId}", async (HttpContext ctx, string groupId) =>
        {
            var body = (await ctx.Request.Body())?.AsArray() ?? [];
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (s.Groups.FirstOrDefault(g => g.Str("id") == groupId) is not { } g) return Results.NotFound();
                if (body.Any(b => b!.AsObject().Str("key") == "Licenses")) return Results.StatusCode(403);
                var settings = g.Arr("groupSettings");
                foreach (var op in body.Select(x => x!.AsObject()))
                {
                    foreach (var old in settings.Where(x => x!.AsObject().Str("key") == op.Str("key")).ToList()) settings.Remove(old);
                    if (op.Str("op") != "remove") settings.Add(new JsonObject { ["key"] = op.Str("key"), ["value"] = op.Str("value"), ["groupId"] = groupId });
                }
                return J.Json(settings.C());
            });
        });
        api.MapGet("/FeatureFlag", () => { lock (s.Gate) return J.Json(s.Flags.Select(f => (JsonNode?)Flag(f.Key, f.Value)).ToArr()); });
        api.MapGet("/FeatureFlag/{name}", (string name) => { lock (s.Gate) return J.Json(Flag(name, s.Flags.Get(name))); });
        api.MapGet("/licenses/tenants/{tenantId}", () => Results.Problem("No licence is granted to this tenant.", statusCode: 403));

        api.MapGet("/groups", (HttpContext ctx) => Locked(s, ctx, _ => J.Json(s.Groups.OrderBy(Rank).Select(g => (JsonNode?)GroupOut(s, g)).ToArr())));
        api.MapGet("/groups/{id}", (HttpContext ctx, string id) => Locked(s, ctx, _ =>
            FindGroup(s, id) is { } g ? J.Json(GroupOut(s, g)) : Results.NotFound()));
        api.MapPost("/groups", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (s.Groups.Any(g => g.Str("externalGroupId") == b.Str("externalGroupId"))) return Results.Conflict();
                var g = new JsonObject
                {
                    ["id"] = J.NewId(), ["externalGroupId"] = b.Str("externalGroupId"), ["displayName"] = b.Str("displayName"),
                    ["visibleGroupIds"] = b.Strings("visibleGroupIds").Select(x => (JsonNode?)x).ToArr(), ["groupSettings"] = new JsonArray(),
                    ["stackRank"] = s.Groups.Count == 0 ? 0 : s.Groups.Max(Rank) + 1
                };
                s.Groups.Add(g);
                return J.Json(GroupOut(s, g));
            });
        });
        api.MapPatch("/groups/order", async (HttpContext ctx) =>
        {
            var ids = (await ctx.Request.Body())!.AsArray().Select(x => x!.ToString()).ToList();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                foreach (var g in s.Groups) g["stackRank"] = ids.IndexOf(g.Str("externalGroupId")) is var i and >= 0 ? i : ids.Count + Rank(g);
                return Results.Ok();
            });
        });
        api.MapPatch("/groups/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (FindGroup(s, id) is not { } g) return Results.NotFound();
                if (b.Str("displayName") is { Length: > 0 } n) g["displayName"] = n;
                if (b.Get("visibleGroupIds") is JsonArray v) g["visibleGroupIds"] = v.C();
                return J.Json(GroupOut(s, g));
            });
        });
        api.MapDelete("/groups/{id}", (HttpContext ctx, string id) => Locked(s, ctx, u =>
            !Admin(u) ? Results.Forbid() : FindGroup(s, id) is { } g && s.Groups.Remove(g) ? Results.NoContent() : Results.NotFound()));

        api.MapGet("/tenant", (HttpContext ctx) => Locked(s, ctx, _ => J.Json(TenantOut(s))));
        api.MapPatch("/tenant", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (b.Get("teamsEnabled") is JsonValue) s.Tenant["teamsEnabled"] = b.Bool("teamsEnabled");
                return J.Json(TenantOut(s));
            });
        });

        api.MapGet("/teams", (HttpContext ctx) => Locked(s, ctx, _ => J.Json(s.Divisions.ToArr())));
        api.MapPost("/teams", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                var id = J.NewId();
                var d = new JsonObject { ["id"] = id, ["effectiveId"] = id, ["name"] = b.Str("name"), ["externalGroupIds"] = b.Arr("externalIds").C(), ["brandId"] = null, ["isBaseTenant"] = false };
                s.Divisions.Add(d);
                return J.Json(d.C());
            });
        });
        api.MapPatch("/teams/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (s.Divisions.FirstOrDefault(d => d.Str("id") == id) is not { } d) return Results.NotFound();
                if (b.Str("name") is { Length: > 0 } n) d["name"] = n;
                if (b.Get("externalIds") is JsonArray a) d["externalGroupIds"] = a.C();
                return J.Json(d.C());
            });
        });
        api.MapDelete("/teams/{id}", (HttpContext ctx, string id) => Locked(s, ctx, u =>
            !Admin(u) ? Results.Forbid() : s.Divisions.RemoveAll(d => d.Str("id") == id && !d.Bool("isBaseTenant")) > 0 ? Results.NoContent() : Results.NotFound()));

        api.MapPost("/users/search", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, _ =>
            {
                var ids = b.Strings("objectIds").Concat(b.Strings("userIds")).ToHashSet();
                return J.Json(s.Users.Where(u => ids.Contains(u.Str("externalObjectId")) || ids.Contains(u.Str("id"))).Select(u => (JsonNode?)UserOut(u)).ToArr());
            });
        });
        api.MapGet("/users/count", (HttpContext ctx, string? tenantId) => Locked(s, ctx, _ =>
            Results.Text(s.Users.Count(u => (int?)u["state"] == 1 && (string.IsNullOrEmpty(tenantId) || InDivision(s, u, tenantId))).ToString())));
        api.MapGet("/users", (HttpContext ctx, string? tenantId, string? searchTerm, int? page, int? pageSize, string[]? orderBy) => Locked(s, ctx, u =>
        {
            if (!Admin(u)) return Results.Forbid();
            IEnumerable<JsonObject> q = s.Users.Where(x => (string.IsNullOrEmpty(tenantId) || InDivision(s, x, tenantId)) &&
                (x.Str("displayName").Has(searchTerm) || x.Str("email").Has(searchTerm)));
            foreach (var o in (orderBy ?? []).Reverse())
            {
                var parts = o.Split(' ');
                var key = parts[0];
                q = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? q.OrderByDescending(x => x.Get(key)?.ToString()) : q.OrderBy(x => x.Get(key)?.ToString());
            }
            return J.Json(Page(q.Select(UserOut).ToList(), page ?? 1, pageSize ?? 15, p =>
                $"/api/users?tenantId={tenantId}&searchTerm={Uri.EscapeDataString(searchTerm ?? "")}&page={p}&pageSize={pageSize ?? 15}"));
        }));
        api.MapPatch("/users/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (s.UserById(id) is not { } x) return Results.NotFound();
                if (b.Get("state") is JsonValue v) x["state"] = v.TryGetValue<int>(out var i) ? i : v.ToString() == "Active" ? 1 : 0;
                return J.Json(UserOut(x));
            });
        });

        api.MapGet("/favorites", (HttpContext ctx) => Locked(s, ctx, u =>
            J.Json(Favs(s, u).Select(s.UserById).OfType<JsonObject>().Select(x => (JsonNode?)UserOut(x)).ToArr())));
        api.MapPost("/favorites", async (HttpContext ctx) =>
        {
            var ids = (await ctx.Request.Body())!.AsArray().Select(x => x!.ToString()).ToList();
            return Locked(s, ctx, u =>
            {
                var f = Favs(s, u);
                f.AddRange(ids.Where(i => !f.Contains(i) && s.UserById(i) != null));
                return Results.Ok();
            });
        });
        api.MapDelete("/favorites", async (HttpContext ctx) =>
        {
            var ids = (await ctx.Request.Body())?.AsArray().Select(x => x!.ToString()).ToList() ?? [];
            return Locked(s, ctx, u =>
            {
                Favs(s, u).RemoveAll(ids.Contains);
                return Results.Ok();
            });
        });

        api.MapGet("/contacts", (HttpContext ctx, bool? favorites, bool? directorySearch, int? page, int? pageSize, string? groupIds, string? filter) => Locked(s, ctx, u =>
        {
            var favs = Favs(s, u);
            var groups = (groupIds ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var visible = s.GroupsOf(u).SelectMany(g => g.Strings("visibleGroupIds")).ToHashSet();
            var directory = directorySearch == true && s.OrgSettings.Any(o => o.Str("key") == "Contacts:DirectorySearchEnabled" && o.Str("value") == "True");
            var list = s.Users.Where(x => x.Str("id") != u.Str("id") && (int?)x["state"] == 1)
                .Where(x => favorites == true ? favs.Contains(x.Str("externalObjectId"))
                    : groups.Length > 0 ? s.UserGroupIds(x).Intersect(groups).Any()
                    : directory || s.UserGroupIds(x).Any(visible.Contains) || favs.Contains(x.Str("externalObjectId")))
                .Where(x => x.Str("displayName").Has(filter) || x.Str("email").Has(filter))
                .OrderBy(x => x.Str("displayName"))
                .Select(x => (JsonNode)new JsonObject
                {
                    ["externalId"] = x.Str("externalObjectId"), ["userId"] = x.Str("id"), ["displayName"] = x.Str("displayName"),
                    ["givenName"] = x.Str("givenName"), ["surName"] = x.Str("surname"), ["email"] = x.Str("email"),
                    ["userPrincipalName"] = x.Str("userPrincipalName"), ["jobTitle"] = x.Str("jobTitle"), ["acsId"] = x.Str("acsId"),
                    ["isFavorite"] = favs.Contains(x.Str("externalObjectId")), ["memberOf"] = x.Arr("groupExternalIds").C()
                }).ToList();
            int p = Math.Max(page ?? 1, 1), size = Math.Max(pageSize ?? 15, 1);
            var slice = list.Skip((p - 1) * size).Take(size).ToArr();
            return J.Json(new JsonObject
            {
                ["values"] = slice, ["totalCount"] = list.Count, ["page"] = p, ["requestedPageSize"] = size,
                ["nextPage"] = p * size < list.Count
                    ? $"/api/contacts?Filter={Uri.EscapeDataString(filter ?? "")}&GroupIds={groupIds}&Favorites={favorites == true}&DirectorySearch={directorySearch == true}&Page={p + 1}&PageSize={size}"
                    : null
            });
        }));

        MapMeetings(api, s);
        MapClients(api, s);
        MapIda(api, s);
        MapCalls(app, s);
    }

    public static IResult Locked(Store s, HttpContext ctx, Func<JsonObject, IResult> f)
    {
        lock (s.Gate) return s.Caller(ctx) is { } u ? f(u) : Results.Unauthorized();
    }

    private static bool Admin(JsonObject u) => u.Strings("roles").Any(r => r is "TENANTADMINISTRATOR" or "TENANTSUPERADMINISTRATOR");

    private static JsonObject Flag(string name, JsonNode? v) => new() { ["name"] = name, ["enabled"] = v is JsonValue b && b.GetValue<bool>() };

    private static int Rank(JsonObject g) => (int?)g["stackRank"] ?? 0;

    private static JsonArray Effective(Store s, JsonObject u)
    {
        var result = s.OrgSettings.Select(o => o.C()).ToList();
        foreach (var g in s.GroupsOf(u).AsEnumerable().Reverse())
            foreach (var gs in g.Arr("groupSettings").Select(x => x!.AsObject()))
            {
                result.RemoveAll(r => r.Str("key") == gs.Str("key"));
                result.Add(new JsonObject { ["key"] = gs.Str("key"), ["value"] = gs.Str("value"), ["groupId"] = g.Str("id") });
            }
        return result.Select(r => (JsonNode?)r).ToArr();
    }

    private static JsonObject? FindGroup(Store s, string id) =>
        id.StartsWith("externalId:") ? s.Groups.FirstOrDefault(g => g.Str("externalGroupId") == id[11..]) : s.Groups.FirstOrDefault(g => g.Str("id") == id);

    private static JsonObject GroupOut(Store s, JsonObject g)
    {
        var o = g.C();
        o["visibleGroupNames"] = g.Strings("visibleGroupIds")
            .Select(v => (JsonNode?)(s.Groups.FirstOrDefault(x => x.Str("externalGroupId") == v)?.Str("displayName") ?? s.EntraGroups.FirstOrDefault(e => e.Str("id") == v)?.Str("displayName") ?? v)).ToArr();
        return o;
    }

    private static JsonObject TenantOut(Store s) => new()
    {
        ["id"] = s.Tenant.Str("id"), ["identifier"] = s.Tenant.Str("identifier"), ["name"] = s.Tenant.Str("name"), ["azureTenantId"] = s.Tenant.Str("azureTenantId"),
        ["defaultIdpIncrementalScope"] = s.Tenant.Str("defaultIdpIncrementalScope"), ["brandId"] = s.Tenant.Get("brandId")?.C(), ["teamsEnabled"] = s.Tenant.Bool("teamsEnabled")
    };

    private static bool InDivision(Store s, JsonObject u, string divisionId) =>
        s.Divisions.FirstOrDefault(d => d.Str("id") == divisionId) is not { } d || d.Bool("isBaseTenant") || d.Strings("externalGroupIds").Intersect(s.UserGroupIds(u)).Any();

    public static JsonObject UserOut(JsonObject u) => new()
    {
        ["externalObjectId"] = u.Str("externalObjectId"), ["id"] = u.Str("id"), ["displayName"] = u.Str("displayName"), ["givenName"] = u.Str("givenName"),
        ["surname"] = u.Str("surname"), ["email"] = u.Str("email"), ["userPrincipalName"] = u.Str("userPrincipalName"), ["userType"] = (int?)u["userType"] ?? 1,
        ["roles"] = u.Strings("roles").Select(r => (JsonNode?)new JsonObject { ["id"] = r.ToLowerInvariant(), ["name"] = r, ["normalizedName"] = r }).ToArr(),
        ["groupExternalIds"] = u.Arr("groupExternalIds").C(), ["state"] = (int?)u["state"] ?? 1, ["lastActivityTime"] = u.Get("lastActivityTime")?.C()
    };

    public static JsonObject Page(List<JsonObject> all, int page, int size, Func<int, string> link)
    {
        page = Math.Max(page, 1);
        size = Math.Max(size, 1);
        return new JsonObject
        {
            ["values"] = all.Skip((page - 1) * size).Take(size).Select(x => (JsonNode?)x).ToArr(), ["totalCount"] = all.Count, ["requestedPageSize"] = size,
            ["nextPage"] = page * size < all.Count ? link(page + 1) : null, ["prevPage"] = page > 1 ? link(page - 1) : null
        };
    }

    private static List<string> Favs(Store s, JsonObject u)
    {
        if (!s.Favorites.TryGetValue(u.Str("id"), out var f)) s.Favorites[u.Str("id")] = f = new();
        return f;
    }

    private static void MapMeetings(RouteGroupBuilder api, Store s)
    {
        api.MapPost("/meetings", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                var id = J.NewId();
                var m = new JsonObject
                {
                    ["Id"] = id, ["OwnerId"] = u.Str("id"), ["Topic"] = b.Str("topic"), ["AllowGuests"] = b.Bool("allowGuests"), ["Private"] = b.Bool("private"),
                    ["StartTime"] = b.Get("startTime")?.C(), ["EndTime"] = b.Get("endTime")?.C(), ["Message"] = b.Get("message")?.C(),
                    ["Participants"] = new JsonArray(), ["JoinUrl"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/join?MeetingId={id}",
                    ["DefaultSpokenLanguage"] = b.Get("defaultSpokenLanguage")?.C(), ["Cancelled"] = false
                };
                AddParticipant(m, "User", u.Str("id"), u.Str("displayName"), u.Str("email"));
                if (b.Get("participants") is JsonObject p) AddParticipants(s, m, p);
                s.Meetings[id] = m;
                return J.Json(m.C());
            });
        });
        api.MapPatch("/meetings/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!s.Meetings.TryGetValue(id, out var m)) return Results.NotFound();
                if (m.Str("OwnerId") != u.Str("id")) return Results.Forbid();
                foreach (var k in new[] { "Topic", "AllowGuests", "Private", "StartTime", "EndTime", "Message", "DefaultSpokenLanguage" })
                    if (b.Get(k) is { } v) m[k] = v.C();
                if (b.Get("participants") is JsonObject p)
                {
                    var keep = p.Arr("users").Select(x => x!.AsObject().Str("id")).Append(u.Str("id")).ToHashSet();
                    var emails = p.Strings("emails").ToHashSet();
                    var phones = p.Strings("phoneNumbers").ToHashSet();
                    var parts = m.Arr("Participants");
                    foreach (var x in parts.Select(x => x!.AsObject()).Where(x => !keep.Contains(x.Str("UserId")) && !emails.Contains(x.Str("Email")) && !phones.Contains(x.Str("PhoneNumber"))).ToList())
                        parts.Remove(x);
                    AddParticipants(s, m, p);
                }
                return J.Json(m.C());
            });
        });
        api.MapGet("/meetings/{id}", (HttpContext ctx, string id) => Locked(s, ctx, _ => s.Meetings.TryGetValue(id, out var m) ? J.Json(m.C()) : Results.NotFound()));
        api.MapGet("/meetings", (HttpContext ctx, DateTimeOffset? minTime, DateTimeOffset? maxTime) => Locked(s, ctx, u => J.Json(s.Meetings.Values
            .Where(m => m.Str("OwnerId") == u.Str("id") || m.Arr("Participants").Any(p => p!.AsObject().Str("UserId") == u.Str("id")))
            .Where(m => (minTime is null || !DateTimeOffset.TryParse(m.Str("EndTime"), out var e) || e >= minTime) &&
                        (maxTime is null || !DateTimeOffset.TryParse(m.Str("StartTime"), out var st) || st <= maxTime))
            .OrderBy(m => m.Str("StartTime")).Select(m => (JsonNode?)m).ToArr())));
        api.MapPost("/meetings/{id}/join", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!s.Meetings.TryGetValue(id, out var m) || m.Bool("Cancelled")) return Results.NotFound();
                var member = m.Arr("Participants").Any(p => p!.AsObject().Str("UserId") == u.Str("id") || p.AsObject().Str("Email") == u.Str("email"));
                if (m.Bool("Private") && !member) return Results.Forbid();
                if (!member) AddParticipant(m, "User", b.Str("id"), b.Str("name"), b.Str("email"));
                return Results.Ok();
            });
        });
        api.MapPatch("/meetings/{id}/cancel", (HttpContext ctx, string id) => Locked(s, ctx, u =>
        {
            if (!s.Meetings.TryGetValue(id, out var m)) return Results.NotFound();
            if (m.Str("OwnerId") != u.Str("id")) return Results.Forbid();
            m["Cancelled"] = true;
            return J.Json(m.C());
        }));
        api.MapPost("/meetings/{id}/participants", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, _ =>
            {
                if (!s.Meetings.TryGetValue(id, out var m)) return Results.NotFound();
                AddParticipants(s, m, b);
                return Results.Ok();
            });
        });
    }

    private static void AddParticipants(Store s, JsonObject m, JsonObject p)
    {
        foreach (var x in p.Arr("users").Select(x => x!.AsObject()))
            AddParticipant(m, "User", x.Str("id"), x.Str("name") is { Length: > 0 } n ? n : s.Name(x.Str("id")), x.Str("email"), x.Bool("sendInvite"));
        foreach (var e in p.Strings("emails")) AddParticipant(m, "Email", null, null, e, true);
        foreach (var ph in p.Strings("phoneNumbers")) AddParticipant(m, "Sms", null, null, null, true, ph);
    }

    private static void AddParticipant(JsonObject m, string type, string? userId, string? name, string? email, bool invite = false, string? phone = null)
    {
        var parts = m.Arr("Participants");
        if (parts.Any(x => x!.AsObject() is var o && ((userId != null && o.Str("UserId") == userId) || (userId == null && email != null && o.Str("Email") == email) || (phone != null && o.Str("PhoneNumber") == phone))))
            return;
        var p = new JsonObject { ["Type"] = type switch { "User" => 1, "Email" => 2, _ => 3 }, ["MeetingId"] = m.Str("Id"), ["InviteStatus"] = invite ? 1 : 3 };
        if (userId != null) { p["UserId"] = userId; p["Name"] = name; }
        if (email != null) p["Email"] = email;
        if (phone != null) p["PhoneNumber"] = phone;
        parts.Add(p);
    }

    private static void MapClients(RouteGroupBuilder api, Store s)
    {
        api.MapGet("/clients", (HttpContext ctx) => Locked(s, ctx, _ =>
            J.Json(new JsonObject { ["totalCount"] = s.ApiClients.Count, ["clients"] = s.ApiClients.Values.Select(c => (JsonNode?)c).ToArr() })));
        api.MapPost("/clients", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                var c = b.C();
                c["id"] = J.NewId();
                c["secrets"] = new JsonArray();
                c["lastUpdated"] = J.Iso(DateTimeOffset.UtcNow);
                s.ApiClients[c.Str("id")] = c;
                return J.Json(c.C());
            });
        });
        api.MapPatch("/clients/{id}", async (HttpContext ctx, string id) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (!Admin(u)) return Results.Forbid();
                if (!s.ApiClients.TryGetValue(id, out var c)) return Results.NotFound();
                foreach (var (k, v) in b) c.Put(k, v?.C());
                c["lastUpdated"] = J.Iso(DateTimeOffset.UtcNow);
                return J.Json(c.C());
            });
        });
        api.MapDelete("/clients/{id}", (HttpContext ctx, string id) => Locked(s, ctx, u => !Admin(u) ? Results.Forbid() : s.ApiClients.Remove(id) ? Results.NoContent() : Results.NotFound()));
        api.MapPost("/clients/{id}/secrets", (HttpContext ctx, string id) => Locked(s, ctx, u =>
        {
            if (!Admin(u)) return Results.Forbid();
            if (!s.ApiClients.TryGetValue(id, out var c)) return Results.NotFound();
            var secret = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(30));
            var sid = J.NewId();
            c.Arr("secrets").Add(new JsonObject { ["id"] = sid, ["secretPrefix"] = secret[..4], ["secret"] = "" });
            c["lastUpdated"] = J.Iso(DateTimeOffset.UtcNow);
            return J.Json(new JsonObject { ["id"] = sid, ["secretPrefix"] = secret[..4], ["secret"] = secret });
        }));
        api.MapDelete("/clients/{id}/secrets/{secretId}", (HttpContext ctx, string id, string secretId) => Locked(s, ctx, u =>
        {
            if (!Admin(u)) return Results.Forbid();
            if (!s.ApiClients.TryGetValue(id, out var c)) return Results.NotFound();
            var list = c.Arr("secrets");
            return list.FirstOrDefault(x => x!.AsObject().Str("id") == secretId) is { } x && list.Remove(x) ? Results.NoContent() : Results.NotFound();
        }));
    }

    private static void MapIda(RouteGroupBuilder api, Store s)
    {
        api.MapPost("/chatSession/create", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                var id = J.NewId();
                var chat = new JsonObject { ["id"] = id, ["userId"] = u.Str("id"), ["title"] = b.Str("title"), ["value"] = b.Str("initialMessage"), ["createdOn"] = J.Iso(DateTimeOffset.UtcNow), ["variables"] = new JsonArray(), ["messages"] = new JsonArray() };
                IdaMessage(chat, "bot", "bot", b.Str("initialMessage"), new JsonArray());
                s.IdaChats[id] = chat;
                return J.Json(IdaResult(chat, chat.Str("value")));
            });
        });
        api.MapGet("/chatSession/getAllChats", (HttpContext ctx) => Locked(s, ctx, u =>
            J.Json(s.IdaChats.Values.Where(c => c.Str("userId") == u.Str("id")).OrderByDescending(c => c.Str("createdOn")).Select(c => (JsonNode?)IdaResult(c, c.Str("value"))).ToArr())));
        api.MapGet("/chatSession/getChatMessages/{chatId}", (HttpContext ctx, string chatId, int? startIdx, int? count) => Locked(s, ctx, u =>
            s.IdaChats.TryGetValue(chatId, out var c) && c.Str("userId") == u.Str("id")
                ? J.Json(c.Arr("messages").Reverse().Skip(startIdx ?? 0).Take(count ?? 100).ToArr()) : Results.NotFound()));
        api.MapDelete("/chatSession/delete/{chatId}", (HttpContext ctx, string chatId) => Locked(s, ctx, u =>
            s.IdaChats.TryGetValue(chatId, out var c) && c.Str("userId") == u.Str("id") && s.IdaChats.Remove(chatId) ? Results.Ok() : Results.NotFound()));
        api.MapPost("/chat", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                var chatId = Var(b, "chatId");
                if (!s.IdaChats.TryGetValue(chatId, out var chat) || chat.Str("userId") != u.Str("id")) return Results.NotFound();
                var (answer, refs) = Answer(s, u, b.Str("input"));
                IdaMessage(chat, u.Str("id"), Var(b, "userName"), b.Str("input"), new JsonArray());
                IdaMessage(chat, "bot", "bot", answer, refs);
                chat["value"] = answer;
                var result = IdaResult(chat, answer);
                result.Arr("variables").Add(new JsonObject { ["key"] = "references", ["value"] = refs.ToJsonString() });
                return J.Json(result);
            });
        });
        api.MapPost("/suggestion", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                var last = b.Arr("chatHistory").Select(x => x!.AsObject().Str("content")).LastOrDefault(x => x.Length > 0) ?? "";
                var (answer, _) = Answer(s, u, last);
                return J.Json(new JsonObject { ["id"] = J.NewId(), ["userId"] = u.Str("id"), ["title"] = last, ["value"] = answer, ["createdOn"] = J.Iso(DateTimeOffset.UtcNow), ["variables"] = new JsonArray() });
            });
        });

        api.MapGet("/feedback/search", (HttpContext ctx, string? searchTerm, int? page, int? pageSize) => Locked(s, ctx, _ =>
        {
            var all = s.Feedback.Values.Where(f => f.ToJsonString().Has(searchTerm)).ToList();
            int p = Math.Max(page ?? 1, 1), size = Math.Max(pageSize ?? 20, 1);
            return J.Json(new JsonObject { ["results"] = all.Skip((p - 1) * size).Take(size).Select(x => (JsonNode?)x).ToArr(), ["totalCount"] = all.Count, ["page"] = p, ["pageSize"] = size });
        }));
        api.MapGet("/feedback/{id}", (HttpContext ctx, string id) => Locked(s, ctx, _ => s.Feedback.TryGetValue(id, out var f) ? J.Json(f.C()) : Results.NotFound()));
        api.MapPost("/feedback", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                if (b.Str("id") is not { Length: > 0 }) b["id"] = J.NewId();
                b["lastModified"] = J.Iso(DateTimeOffset.UtcNow);
                b["modifiedBy"] = u.Str("displayName");
                s.Feedback[b.Str("id")] = b;
                return J.Json(b.C());
            });
        });

        api.MapGet("/knowledge/{tenantId}/sources", (HttpContext ctx, string tenantId) => Locked(s, ctx, _ =>
            J.Json(s.Sources.Values.Where(x => x.Str("tenantId") == tenantId).Select(x => (JsonNode?)x).ToArr())));
        api.MapGet("/knowledge/{tenantId}/sources/docUrl", (HttpContext ctx, string url) => Locked(s, ctx, _ =>
            Results.Text(s.Drives.Values.SelectMany(d => d.Items.Values).FirstOrDefault(i => url.Has(i.Meta.Str("name")))?.Meta.Str("webUrl") ?? url)));
        api.MapGet("/knowledge/{tenantId}/sources/{id}", (HttpContext ctx, string id) => Locked(s, ctx, _ => s.Sources.TryGetValue(id, out var x) ? J.Json(x.C()) : Results.NotFound()));
        api.MapDelete("/knowledge/{tenantId}/sources/{id}", (HttpContext ctx, string id) => Locked(s, ctx, _ => s.Sources.Remove(id) ? Results.Ok() : Results.NotFound()));
        api.MapPost("/knowledge/{tenantId}/sources", async (HttpContext ctx, string tenantId) => await SaveSource(ctx, s, tenantId, true));
        api.MapPut("/knowledge/{tenantId}/sources", async (HttpContext ctx, string tenantId) => await SaveSource(ctx, s, tenantId, false));
        api.MapPost("/knowledge/{tenantId}/sources/{id}/index", (HttpContext ctx, string id) => Locked(s, ctx, _ =>
        {
            if (!s.Sources.TryGetValue(id, out var x)) return Results.NotFound();
            x["lastIndexed"] = J.Iso(DateTimeOffset.UtcNow);
            x["documentCount"] = s.Drives.Values.Sum(d => d.Items.Values.Count(i => i.Content != null && i.Meta.Str("webUrl").Has(x.Str("url"))));
            return Results.Accepted();
        }));

        api.MapGet("/search", (HttpContext ctx, string? searchText, int? page, int? pageSize) => Locked(s, ctx, u =>
        {
            var hits = KnowledgeApi.Visible(s, u).Where(c => KnowledgeApi.Text(c).Has(searchText)).ToList();
            int p = Math.Max(page ?? 0, 0), size = Math.Max(pageSize ?? 10, 1);
            return J.Json(new JsonObject
            {
                ["totalCount"] = hits.Count,
                ["searchResults"] = hits.Skip(p * size).Take(size).Select(c => (JsonNode?)new JsonObject
                {
                    ["score"] = 1.0,
                    ["document"] = new JsonObject
                    {
                        ["id"] = c.Str("Id"), ["tenantId"] = s.Tenant.Str("id"), ["type"] = 1, ["startDate"] = c.Str("StartTime"), ["endDate"] = c.Str("LastUpdated"),
                        ["lastModified"] = c.Str("LastUpdated"), ["tags"] = c.Arr("Tags").C(), ["name"] = c.Str("Name"), ["content"] = c.Str("Description"),
                        ["author"] = new JsonObject { ["id"] = c.Str("AuthorId"), ["displayName"] = c.Str("Author") },
                        ["collaborators"] = c.Strings("SharedWith").Select(x => (JsonNode?)new JsonObject { ["id"] = x, ["displayName"] = s.Name(x) }).ToArr()
                    }
                }).ToArr()
            });
        }));
    }

    private static async Task<IResult> SaveSource(HttpContext ctx, Store s, string tenantId, bool create)
    {
        var b = (await ctx.Request.Body())!.AsObject();
        return Locked(s, ctx, u =>
        {
            if (create) b.Put("id", J.NewId());
            else if (!s.Sources.ContainsKey(b.Str("id"))) return Results.NotFound();
            b.Put("tenantId", tenantId);
            b.Put("lastModified", J.Iso(DateTimeOffset.UtcNow));
            s.Sources[b.Str("id")] = b;
            return J.Json(b.C());
        });
    }

    private static string Var(JsonObject ask, string key) =>
        ask.Arr("variables").Select(v => v!.AsObject()).FirstOrDefault(v => v.Str("key") == key)?.Str("value") ?? "";

    private static JsonObject IdaResult(JsonObject chat, string value) => new()
    {
        ["id"] = chat.Str("id"), ["userId"] = chat.Str("userId"), ["title"] = chat.Str("title"), ["value"] = value, ["createdOn"] = chat.Str("createdOn"), ["variables"] = new JsonArray()
    };

    private static void IdaMessage(JsonObject chat, string userId, string userName, string content, JsonArray refs) =>
        chat.Arr("messages").Add(new JsonObject
        {
            ["userId"] = userId, ["userName"] = userName, ["content"] = content, ["context"] = "", ["rawContext"] = "", ["timestamp"] = J.Iso(DateTimeOffset.UtcNow), ["references"] = refs.ToJsonString()
        });

    private static (string, JsonArray) Answer(Store s, JsonObject u, string question)
    {
        var words = question.Split([' ', ',', '.', '?', '!'], StringSplitOptions.RemoveEmptyEntries).Where(w => w.Length > 3).ToList();
        var found = KnowledgeApi.Visible(s, u).Select(c => (c, score: words.Count(w => KnowledgeApi.Text(c).Has(w)))).Where(x => x.score > 0)
            .OrderByDescending(x => x.score).Take(3).ToList();
        if (found.Count == 0) return ($"I found nothing in your collections about \"{question}\".", new JsonArray());
        var text = "These collections match your question:\n" + string.Join("\n", found.Select(f =>
            $"- {f.c.Str("Name")} ({f.c.Arr("Items").Count} items, by {f.c.Str("Author")}){(f.c.Str("Description") is { Length: > 0 } d ? ": " + d : "")}"));
        return (text, found.Select((f, i) => (JsonNode?)new JsonObject { ["Number"] = i + 1, ["LinkLabel"] = f.c.Str("Name"), ["Source"] = "/collections/" + f.c.Str("Id") }).ToArr());
    }

    private static void MapCalls(WebApplication app, Store s)
    {
        app.MapPost("/push/add-device-token", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, u =>
            {
                var d = b.Get("deviceInfo")?.AsObject().C() ?? new JsonObject();
                d["userId"] = u.Str("id");
                s.PushDevices[d.Str("deviceId") is { Length: > 0 } id ? id : J.NewId()] = d;
                return Results.Ok();
            });
        });
        app.MapMethods("/push/remove-device-token", ["POST", "DELETE"], async (HttpContext ctx) =>
        {
            var deviceId = (await ctx.Request.Body())?.AsObject().Get("deviceInfo")?.AsObject().Str("deviceId") ?? "";
            return Locked(s, ctx, u =>
            {
                var gone = s.PushDevices.Where(d => d.Value.Str("userId") == u.Str("id") && (deviceId.Length == 0 || d.Key == deviceId)).Select(d => d.Key).ToList();
                gone.ForEach(k => s.PushDevices.Remove(k));
                return gone.Count > 0 ? Results.Ok() : Results.NotFound();
            });
        });
        app.MapPost("/push/get-web-push-public-key", () => { lock (s.Gate) return Results.Text(s.WebPushPublicKey); });

        app.MapPost("/vision/analyze", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files.GetFile("image") is not { } file) return Results.BadRequest();
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            return J.Json(Vision.Analyze(ms.ToArray()));
        });

        app.MapPost("/callrecording/{serverCallId}", (HttpContext ctx, string serverCallId) => Locked(s, ctx, u =>
        {
            if (s.Recordings.Values.Any(r => r.Str("serverCallId") == serverCallId && r.Str("state") != "Ended")) return Results.Conflict();
            var id = J.NewId();
            s.Recordings[id] = new JsonObject { ["serverCallId"] = serverCallId, ["state"] = "Started", ["startedBy"] = u.Str("id"), ["startedOn"] = J.Iso(DateTimeOffset.UtcNow) };
            return J.Json(new JsonObject { ["recordingId"] = id, ["recordingState"] = "started" });
        }));
        app.MapGet("/callrecording/{serverCallId}", (HttpContext ctx, string serverCallId) => Locked(s, ctx, _ =>
            s.Recordings.LastOrDefault(r => r.Value.Str("serverCallId") == serverCallId) is { Value: not null } r
                ? J.Json(new JsonObject { ["state"] = r.Value.Str("state"), ["recordingId"] = r.Key }) : J.Json(new JsonObject { ["state"] = "Unknown", ["recordingId"] = "" })));
        app.MapPatch("/callrecording/{serverCallId}/{recordingId}", async (HttpContext ctx, string serverCallId, string recordingId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return Locked(s, ctx, _ =>
            {
                if (!s.Recordings.TryGetValue(recordingId, out var r) || r.Str("serverCallId") != serverCallId) return Results.NotFound();
                var (from, to) = b.Str("recordingOperation") switch { "Stop" => ("", "Ended"), "Pause" => ("Started", "Paused"), _ => ("Paused", "Started") };
                if (r.Str("state") == "Ended" || (from.Length > 0 && r.Str("state") != from))
                    return J.Json(new JsonObject { ["status"] = 409, ["reasonPhrase"] = "Recording is " + r.Str("state") });
                r["state"] = to;
                return J.Json(new JsonObject { ["status"] = 200, ["reasonPhrase"] = "OK" });
            });
        });

        app.MapPost("/captions/ingest", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            lock (s.Gate)
            {
                if (!s.Captions.TryGetValue(b.Str("callId"), out var list)) s.Captions[b.Str("callId")] = list = new();
                list.AddRange(b.Arr("captions").Select(c => c!.AsObject().C()));
            }
            return Results.Ok();
        });
        app.MapPost("/captions/translate", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())?.AsObject() ?? new JsonObject();
            string Base(string l) => l.Split('-')[0].ToLowerInvariant();
            // Base keeps the lower-cased part before the first hyphen, so en-US to en-GB returns
            // the text unchanged and any other pair gets 501. The translation service this stands
            // in for translates instead.
            return Base(b.Str("sourceLanguage")) == Base(b.Str("targetLanguage"))
                ? J.Json(new JsonObject { ["language"] = b.Str("targetLanguage"), ["text"] = b.Str("text") })
                : Results.Problem($"No translation from {b.Str("sourceLanguage")} to {b.Str("targetLanguage")} is available here.", statusCode: 501);
        });
        app.MapPost("/timestamp", () => Results.Text(DateTimeOffset.UtcNow.ToString("o")));

        var maps = app.MapGroup("/callcontainermaps");
        maps.MapGet("", (HttpContext ctx) => Locked(s, ctx, _ => J.Json(new JsonObject { ["callContainerMaps"] = s.ContainerMaps.Values.Select(m => (JsonNode?)m).ToArr() })));
        maps.MapGet("/{callId}", (HttpContext ctx, string callId) => Locked(s, ctx, _ =>
            J.Json(new JsonObject { ["callContainerMap"] = s.ContainerMaps.TryGetValue(callId, out var m) ? m.C() : null })));
        maps.MapPost("", async (HttpContext ctx) => { return await SaveMap(ctx, s, true); });
        maps.MapPut("", async (HttpContext ctx) => { return await SaveMap(ctx, s, false); });
        maps.MapDelete("/{callId}", (HttpContext ctx, string callId) => Locked(s, ctx, _ => s.ContainerMaps.Remove(callId) ? Results.NoContent() : Results.NotFound()));

        app.MapPost("/callevents", async (HttpContext ctx) =>
        {
            var b = await ctx.Request.Body();
            return Locked(s, ctx, u =>
            {
                var events = b is JsonArray a ? a.Select(x => x!.AsObject().C()).ToList() : [b!.AsObject().C()];
                foreach (var e in events) e["ReportedBy"] = u.Str("id");
                s.CallEvents.AddRange(events);
                return Results.Text(events.Count.ToString());
            });
        });

        foreach (var kind in new[] { "jobs", "users", "workflows" })
            app.MapGet("/flow/" + kind, (HttpContext ctx) =>
            {
                lock (s.Gate)
                    return Store.ReadToken(ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", "")) is null
                        ? Results.Unauthorized() : J.Json(s.Flow.Arr(kind).C());
            });
    }

    private static async Task<IResult> SaveMap(HttpContext ctx, Store s, bool create)
    {
        var b = (await ctx.Request.Body())!.AsObject();
        return Locked(s, ctx, _ =>
        {
            var id = b.Str("callId");
            if (create == s.ContainerMaps.ContainsKey(id)) return create ? Results.Conflict() : Results.NotFound();
            b.Put("lastModified", J.Iso(DateTimeOffset.UtcNow));
            s.ContainerMaps[id] = b;
            return J.Json(new JsonObject { ["callContainerMap"] = b.C() });
        });
    }
}
