// Stands in for Azure Communication Services chat (REST and identities), the Selrodex chat thread API and its SignalR hub chatHub.
using System.Security.Claims;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace Backend;

public class ChatHub(Store s) : Hub
{
    public override async Task OnConnectedAsync()
    {
        string? acs;
        lock (s.Gate) acs = s.Caller(Context.GetHttpContext()!)?.Str("acsId");
        if (acs is null) Context.Abort();
        else await Groups.AddToGroupAsync(Context.ConnectionId, acs);
        await base.OnConnectedAsync();
    }

    private List<string> Others(string threadId, bool andCaller = false)
    {
        lock (s.Gate)
        {
            var me = s.Caller(Context.GetHttpContext()!)?.Str("acsId");
            return s.Threads.TryGetValue(threadId, out var t) ? ChatApi.Members(t).Where(m => andCaller || m != me).ToList() : [];
        }
    }

    // The adder's own clients hear of it too: they show the thread's new name and members from it.
    public Task ParticipantJoined(string threadId) => Clients.Groups(Others(threadId, andCaller: true)).SendAsync("ParticipantJoined", threadId);

    public Task ChatThreadUpdated(string threadId) => Clients.Groups(Others(threadId)).SendAsync("ChatThreadUpdated", threadId);

    public Task DeleteChat(string threadId, List<string> ids) => Clients.Groups(ids).SendAsync("DeleteChat", threadId, ids);

    public Task SendMessageWithMessage(string threadId, string message, string acsUserId, DateTimeOffset time)
    {
        lock (s.Gate)
        {
            if (!s.Threads.TryGetValue(threadId, out var t) || !ChatApi.Members(t).Contains(acsUserId)) return Task.CompletedTask;
            if (time >= DateTimeOffset.Parse(t.Str("lastActivity")))
            {
                t["lastMessage"] = message;
                t["lastActivity"] = J.Iso(time);
            }
        }
        // The other members heard of the message when it was posted; the sender's clients fetch it now.
        return Clients.Group(acsUserId).SendAsync("ReceiveMessage", threadId);
    }
}

public static class ChatApi
{
    public static IEnumerable<string> Members(JsonObject t) => t.Arr("participants").Select(p => p!["communicationIdentifier"]!["rawId"]!.ToString());

    private static JsonObject Ident(string acsId) => new() { ["rawId"] = acsId, ["communicationUser"] = new JsonObject { ["id"] = acsId } };

    private static JsonObject Participant(string acsId, string name, string? shareFrom = null) => new()
    {
        ["communicationIdentifier"] = Ident(acsId), ["displayName"] = name, ["shareHistoryTime"] = shareFrom ?? J.Iso(DateTimeOffset.MinValue)
    };

    private static string? AcsCaller(Store s, HttpContext ctx)
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        if (auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && Store.ReadToken(auth[7..])?.FindFirst("skypeid")?.Value is { } acs) return "8:" + acs;
        // Without an ACS bearer token, the caller's app sign-in is accepted in this stub, whereas
        // the Communication Services chat API only accepts a user access token in the
        // Authorization header.
        return s.Caller(ctx)?.Str("acsId");
    }

    private static IResult WithThread(Store s, HttpContext ctx, string threadId, Func<JsonObject, string, IResult> f)
    {
        lock (s.Gate)
        {
            if (AcsCaller(s, ctx) is not { } me) return Results.Unauthorized();
            if (!s.Threads.TryGetValue(threadId, out var t)) return Results.NotFound();
            return Members(t).Contains(me) ? f(t, me) : Results.Forbid();
        }
    }

    private static JsonObject NewThread(Store s, string topic, string creator, string? groupId)
    {
        var id = $"19:{Guid.NewGuid():N}@thread.v2";
        var t = new JsonObject
        {
            ["id"] = id, ["topic"] = topic, ["createdOn"] = J.Iso(DateTimeOffset.UtcNow), ["createdBy"] = creator, ["groupId"] = groupId ?? "",
            ["participants"] = new JsonArray(), ["messages"] = new JsonArray(), ["seq"] = 0, ["counts"] = new JsonObject(), ["readReceipts"] = new JsonArray(),
            ["lastMessage"] = "", ["lastActivity"] = J.Iso(DateTimeOffset.UtcNow)
        };
        s.Threads[id] = t;
        return t;
    }

    private static JsonObject AddMessage(JsonObject t, string type, string sender, string senderName, JsonObject content, JsonNode? metadata)
    {
        var seq = ((int?)t["seq"] ?? 0) + 1;
        t["seq"] = seq;
        var now = DateTimeOffset.UtcNow;
        var msg = new JsonObject
        {
            ["id"] = now.ToUnixTimeMilliseconds().ToString() + seq, ["type"] = type, ["sequenceId"] = seq.ToString(), ["version"] = now.ToUnixTimeMilliseconds().ToString(),
            ["content"] = content, ["senderDisplayName"] = senderName, ["createdOn"] = J.Iso(now), ["senderCommunicationIdentifier"] = Ident(sender),
            ["metadata"] = metadata?.C() ?? new JsonObject()
        };
        t.Arr("messages").Add(msg);
        return msg;
    }

    private static void AddParticipants(Store s, JsonObject t, IEnumerable<(string Id, string Name)> people, string initiator, string? shareFrom)
    {
        var added = new JsonArray();
        foreach (var (id, name) in people.Select(p => (Id: s.UserById(p.Id)?.Str("acsId") ?? p.Id, p.Name)).Where(p => p.Id.Length > 0 && !Members(t).Contains(p.Id)).DistinctBy(p => p.Id).ToList())
        {
            var p = Participant(id, name.Length > 0 ? name : s.UserById(id)?.Str("displayName") ?? "", shareFrom);
            t.Arr("participants").Add(p);
            added.Add(p.C());
        }
        if (added.Count > 0) AddMessage(t, "participantAdded", initiator, s.UserById(initiator)?.Str("displayName") ?? "", new JsonObject { ["participants"] = added, ["initiatorCommunicationIdentifier"] = Ident(initiator) }, null);
    }

    /// <summary>A thread started without a topic is named, for each member, after the other members.</summary>
    private static string Topic(JsonObject t, string me) => t.Str("topic") is "<topic-not-set>" or ""
        ? string.Join(", ", t.Arr("participants").Where(p => p!["communicationIdentifier"]!["rawId"]!.ToString() != me).Select(p => p!["displayName"]?.ToString()))
        : t.Str("topic");

    private static JsonObject History(JsonObject t, string me) => new()
    {
        ["chatThreadId"] = t.Str("id"), ["lastActivityUtc"] = t.Str("lastActivity"), ["lastMessage"] = t.Str("lastMessage"), ["topic"] = Topic(t, me), ["groupId"] = t.Str("groupId"),
        ["newMessageCount"] = (int?)t["counts"]![me] ?? 0,
        ["participants"] = t.Arr("participants").Select(p => (JsonNode?)new JsonObject { ["id"] = p!["communicationIdentifier"]!["rawId"]!.ToString(), ["displayName"] = p["displayName"]?.ToString() }).ToArr()
    };

    private static IEnumerable<(string, string)> People(JsonObject b, string listKey) =>
        b.Arr(listKey).Select(p => p!.AsObject()).Select(p => (p.Get("communicationIdentifier") is JsonObject ci ? ci.Str("rawId") : p.Str("id"), p.Str("displayName")));

    public static void Map(WebApplication app, Store s)
    {
        app.MapHub<ChatHub>("/chatHub");
        var hub = app.Services.GetRequiredService<IHubContext<ChatHub>>();

        string Origin(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/";
        IResult Token(HttpContext ctx) => SelrodexApi.Locked(s, ctx, u => J.Json(new JsonObject
        {
            ["endpoint"] = Origin(ctx), ["id"] = u.Str("acsId"), ["chatApiVersion"] = "2024-03-07",
            ["token"] = s.Issue(Origin(ctx) + "acs", "acs", [new Claim("skypeid", u.Str("acsId")[2..]), new("sub", u.Str("id")), new("scope", "chat voip")], TimeSpan.FromHours(24))
        }));
        app.MapPost("/api/accesstoken/createorgetacsuser", Token);
        app.MapPost("/api/accesstoken/refreshacstoken", Token);
        app.MapPost("/api/accesstoken/getacsuserids", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return SelrodexApi.Locked(s, ctx, _ => J.Json(new JsonObject
            {
                ["acsUserModels"] = b.Strings("userIds").Select(id => s.UserById(id) is { } x ? (JsonNode?)new JsonObject { ["userId"] = id, ["acsId"] = x.Str("acsId") } : null).Where(x => x != null).ToArr()
            }));
        });

        var ct = app.MapGroup("/api/chatthread");
        ct.MapPost("", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return SelrodexApi.Locked(s, ctx, u =>
            {
                var me = u.Str("acsId");
                var groupId = b.Str("groupId");
                var t = groupId.Length > 0 ? s.Threads.Values.FirstOrDefault(x => x.Str("groupId") == groupId) : null;
                if (t is null)
                {
                    t = NewThread(s, b.Str("topic"), me, groupId);
                    t.Arr("participants").Add(Participant(me, u.Str("displayName")));
                }
                AddParticipants(s, t, People(b, "participants").Append((me, u.Str("displayName"))), me, null);
                return J.Json(History(t, me));
            });
        });
        ct.MapPut("/AddParticipants", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, b.Str("chatThreadId"), (t, me) =>
            {
                AddParticipants(s, t, People(b, "participants"), me, b.Str("shareHistoryTime"));
                return J.Json(History(t, me));
            });
        });
        ct.MapPut("/UpdateNewMessageCount", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, b.Str("chatThreadId"), (t, me) =>
            {
                t["counts"]![me] = (int?)b.Get("newMessageCount") ?? 0;
                return J.Json(History(t, me));
            });
        });
        ct.MapGet("/GetChatHistoryList", (HttpContext ctx) => SelrodexApi.Locked(s, ctx, u =>
            J.Json(s.Threads.Values.Where(t => Members(t).Contains(u.Str("acsId"))).OrderByDescending(t => t.Str("lastActivity")).Select(t => (JsonNode?)History(t, u.Str("acsId"))).ToArr())));
        ct.MapGet("/GetChatHistory", (HttpContext ctx, string chatThreadId) => WithThread(s, ctx, chatThreadId, (t, me) => J.Json(History(t, me))));
        ct.MapDelete("", async (HttpContext ctx) =>
        {
            var id = (await ctx.Request.Body())?.ToString() ?? "";
            return WithThread(s, ctx, id, (t, _) =>
            {
                s.Threads.Remove(id);
                return J.Json(Members(t).Select(m => (JsonNode?)m).ToArr());
            });
        });

        var chat = app.MapGroup("/chat/threads");
        chat.MapPost("", async (HttpContext ctx) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            lock (s.Gate)
            {
                if (AcsCaller(s, ctx) is not { } me) return Results.Unauthorized();
                var t = NewThread(s, b.Str("topic"), me, null);
                t.Arr("participants").Add(Participant(me, s.UserById(me)?.Str("displayName") ?? ""));
                AddParticipants(s, t, People(b, "participants"), me, null);
                return J.Json(new JsonObject { ["chatThread"] = ThreadOut(t) }, 201);
            }
        });
        chat.MapGet("", (HttpContext ctx, int? maxPageSize, DateTimeOffset? startTime, int? skip) =>
        {
            lock (s.Gate)
            {
                if (AcsCaller(s, ctx) is not { } me) return Results.Unauthorized();
                var list = s.Threads.Values.Where(t => Members(t).Contains(me) && (startTime is null || DateTimeOffset.Parse(t.Str("lastActivity")) >= startTime))
                    .OrderByDescending(t => t.Str("lastActivity")).ToList();
                int size = maxPageSize ?? 100, from = skip ?? 0;
                return J.Json(new JsonObject
                {
                    ["value"] = list.Skip(from).Take(size).Select(t => (JsonNode?)new JsonObject { ["id"] = t.Str("id"), ["topic"] = t.Str("topic"), ["lastMessageReceivedOn"] = t.Str("lastActivity") }).ToArr(),
                    ["nextLink"] = from + size < list.Count ? $"{Origin(ctx)}chat/threads?maxPageSize={size}&skip={from + size}" + (startTime is null ? "" : "&startTime=" + Uri.EscapeDataString(J.Iso(startTime.Value))) : null
                });
            }
        });
        chat.MapGet("/{threadId}", (HttpContext ctx, string threadId) => WithThread(s, ctx, threadId, (t, _) => J.Json(ThreadOut(t))));
        chat.MapPatch("/{threadId}", async (HttpContext ctx, string threadId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, threadId, (t, me) =>
            {
                t["topic"] = b.Str("topic");
                AddMessage(t, "topicUpdated", me, s.UserById(me)?.Str("displayName") ?? "", new JsonObject { ["topic"] = b.Str("topic"), ["initiatorCommunicationIdentifier"] = Ident(me) }, null);
                return Results.NoContent();
            });
        });
        chat.MapDelete("/{threadId}", (HttpContext ctx, string threadId) => WithThread(s, ctx, threadId, (t, _) => s.Threads.Remove(threadId) ? Results.NoContent() : Results.NotFound()));
        chat.MapPost("/{threadId}/messages", async (HttpContext ctx, string threadId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            List<string> notify = [];
            var result = WithThread(s, ctx, threadId, (t, me) =>
            {
                var msg = AddMessage(t, b.Str("type") is { Length: > 0 } ty ? ty : "text", me, b.Str("senderDisplayName"), new JsonObject { ["message"] = b.Str("content") }, b.Get("metadata"));
                t["lastMessage"] = b.Str("content");
                t["lastActivity"] = msg.Str("createdOn");
                notify = Members(t).Where(m => m != me).ToList();
                foreach (var m in notify) t["counts"]![m] = ((int?)t["counts"]![m] ?? 0) + 1;
                return J.Json(new JsonObject { ["id"] = msg.Str("id") }, 201);
            });
            if (notify.Count > 0) await hub.Clients.Groups(notify).SendAsync("ReceiveMessage", threadId);
            return result;
        });
        chat.MapGet("/{threadId}/messages", (HttpContext ctx, string threadId, int? maxPageSize, DateTimeOffset? startTime, int? skip) => WithThread(s, ctx, threadId, (t, me) =>
        {
            var from = t.Arr("participants").FirstOrDefault(p => p!["communicationIdentifier"]!["rawId"]!.ToString() == me)?["shareHistoryTime"]?.ToString();
            var list = t.Arr("messages").Select(m => m!.AsObject()).Where(m => m.Get("deletedOn") is null)
                .Where(m => (startTime is null || DateTimeOffset.Parse(m.Str("createdOn")) >= startTime) && (from is null || string.CompareOrdinal(m.Str("createdOn"), from) >= 0))
                .Reverse().ToList();
            int size = maxPageSize ?? 100, sk = skip ?? 0;
            return J.Json(new JsonObject
            {
                ["value"] = list.Skip(sk).Take(size).Select(m => (JsonNode?)m).ToArr(),
                ["nextLink"] = sk + size < list.Count ? $"{Origin(ctx)}chat/threads/{Uri.EscapeDataString(threadId)}/messages?maxPageSize={size}&skip={sk + size}" + (startTime is null ? "" : "&startTime=" + Uri.EscapeDataString(J.Iso(startTime.Value))) : null
            });
        }));
        chat.MapGet("/{threadId}/messages/{messageId}", (HttpContext ctx, string threadId, string messageId) => WithThread(s, ctx, threadId, (t, _) =>
            Message(t, messageId) is { } m ? J.Json(m.C()) : Results.NotFound()));
        chat.MapPatch("/{threadId}/messages/{messageId}", async (HttpContext ctx, string threadId, string messageId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, threadId, (t, me) =>
            {
                if (Message(t, messageId) is not { } m) return Results.NotFound();
                if (m["senderCommunicationIdentifier"]!["rawId"]!.ToString() != me) return Results.Forbid();
                if (b.Get("content") is not null) m["content"]!["message"] = b.Str("content");
                if (b.Get("metadata") is { } md) m["metadata"] = md.C();
                m["editedOn"] = J.Iso(DateTimeOffset.UtcNow);
                m["version"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                return Results.NoContent();
            });
        });
        chat.MapDelete("/{threadId}/messages/{messageId}", (HttpContext ctx, string threadId, string messageId) => WithThread(s, ctx, threadId, (t, me) =>
        {
            if (Message(t, messageId) is not { } m) return Results.NotFound();
            if (m["senderCommunicationIdentifier"]!["rawId"]!.ToString() != me) return Results.Forbid();
            m["deletedOn"] = J.Iso(DateTimeOffset.UtcNow);
            return Results.NoContent();
        }));
        chat.MapGet("/{threadId}/participants", (HttpContext ctx, string threadId) => WithThread(s, ctx, threadId, (t, _) =>
            J.Json(new JsonObject { ["value"] = t.Arr("participants").C(), ["nextLink"] = null })));
        chat.MapPost("/{threadId}/participants/{action}", async (HttpContext ctx, string threadId, string action) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, threadId, (t, me) =>
            {
                if (action == ":add")
                {
                    AddParticipants(s, t, People(b, "participants"), me, null);
                    return J.Json(new JsonObject(), 201);
                }
                if (action != ":remove") return Results.NotFound();
                var rawId = b.Get("communicationIdentifier")?.AsObject().Str("rawId") ?? b.Str("rawId");
                var parts = t.Arr("participants");
                if (parts.FirstOrDefault(p => p!["communicationIdentifier"]!["rawId"]!.ToString() == rawId) is not { } gone) return Results.NotFound();
                parts.Remove(gone);
                AddMessage(t, "participantRemoved", me, s.UserById(me)?.Str("displayName") ?? "", new JsonObject { ["participants"] = new JsonArray(gone), ["initiatorCommunicationIdentifier"] = Ident(me) }, null);
                return Results.NoContent();
            });
        });
        chat.MapPost("/{threadId}/readReceipts", async (HttpContext ctx, string threadId) =>
        {
            var b = (await ctx.Request.Body())!.AsObject();
            return WithThread(s, ctx, threadId, (t, me) =>
            {
                var receipts = t.Arr("readReceipts");
                foreach (var r in receipts.Where(r => r!["senderCommunicationIdentifier"]!["rawId"]!.ToString() == me).ToList()) receipts.Remove(r);
                receipts.Add(new JsonObject { ["senderCommunicationIdentifier"] = Ident(me), ["chatMessageId"] = b.Str("chatMessageId"), ["readOn"] = J.Iso(DateTimeOffset.UtcNow) });
                return Results.Ok();
            });
        });
        chat.MapGet("/{threadId}/readReceipts", (HttpContext ctx, string threadId) => WithThread(s, ctx, threadId, (t, _) =>
            J.Json(new JsonObject { ["value"] = t.Arr("readReceipts").C(), ["nextLink"] = null })));
        // Typing notifications are accepted and dropped here, whereas the Communication Services
        // chat service relays them to the other participants as typing-indicator events.
        chat.MapPost("/{threadId}/typing", (HttpContext ctx, string threadId) => WithThread(s, ctx, threadId, (_, _) => Results.Ok()));
    }

    private static JsonObject? Message(JsonObject t, string id) =>
        t.Arr("messages").Select(m => m!.AsObject()).FirstOrDefault(m => m.Str("id") == id && m.Get("deletedOn") is null);

    private static JsonObject ThreadOut(JsonObject t) => new()
    {
        ["id"] = t.Str("id"), ["topic"] = t.Str("topic"), ["createdOn"] = t.Str("createdOn"), ["createdByCommunicationIdentifier"] = Ident(t.Str("createdBy"))
    };
}
