// Stands in for the ACS calling service's signalling: each call agent of the ACS Calling stand-in holds a WebSocket here, signed in
// by its ACS token; a message goes to the agents of the users it is addressed to, or else to those who take part in its conversation.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

namespace Backend;

public static class CallingApi
{
    private sealed record Agent(string Mri, WebSocket Socket, SemaphoreSlim Gate);

    private static readonly ConcurrentDictionary<Agent, byte> Agents = new();
    private static readonly ConcurrentDictionary<string, HashSet<string>> Conversations = new();

    public static void Map(WebApplication app)
    {
        app.UseWebSockets();
        app.Map("/acs/calling", async (HttpContext ctx) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest || Store.ReadToken(ctx.Request.Query["access_token"].ToString())?.FindFirst("skypeid")?.Value is not { } id)
                return Results.Unauthorized();
            var agent = new Agent("8:" + id, await ctx.WebSockets.AcceptWebSocketAsync(), new SemaphoreSlim(1, 1));
            Agents[agent] = 0;
            try
            {
                while (await Receive(agent.Socket) is { } text)
                    if (JsonNode.Parse(text) is JsonObject msg) await Route(agent, msg);
            }
            catch (WebSocketException) { }
            finally
            {
                Agents.TryRemove(agent, out _);
                if (!Agents.Keys.Any(a => a.Mri == agent.Mri))
                    foreach (var conversationId in Conversations.Where(c => { lock (c.Value) return c.Value.Contains(agent.Mri); }).Select(c => c.Key).ToList())
                        await Route(agent, new JsonObject { ["type"] = "leave", ["conversationId"] = conversationId });
            }
            return Results.Empty;
        });
    }

    private static HashSet<string> Members(string conversationId) => Conversations.GetOrAdd(conversationId, _ => []);

    private static Task Route(Agent from, JsonObject msg)
    {
        msg["from"] = from.Mri;
        var conversationId = msg.Str("conversationId");
        var members = Members(conversationId);
        List<string> to;
        lock (members)
        {
            if (msg.Str("type") == "leave") members.Remove(from.Mri);
            else members.Add(from.Mri);
            to = msg["to"] is JsonArray list ? list.Select(x => x!.ToString()).ToList() : [.. members];
        }
        return Send(to, from, msg);
    }

    private static async Task Send(IEnumerable<string> mris, Agent from, JsonObject msg)
    {
        var bytes = Encoding.UTF8.GetBytes(msg.ToJsonString());
        var targets = mris.ToHashSet();
        foreach (var agent in Agents.Keys.Where(a => a != from && targets.Contains(a.Mri)))
        {
            await agent.Gate.WaitAsync();
            try { await agent.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
            catch (WebSocketException) { }
            finally { agent.Gate.Release(); }
        }
    }

    private static async Task<string?> Receive(WebSocket socket)
    {
        var buffer = new byte[16384];
        using var text = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            text.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(text.ToArray());
    }
}
