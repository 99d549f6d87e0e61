// Stand-in for the Azure.Communication.Chat package: ChatClient and ChatThreadClient over the ACS Chat REST API at the given endpoint.
using System.Net.Http.Json;
using System.Text.Json;
using Azure.Core;

namespace Azure.Communication.Chat;

public class ChatClient
{
    private readonly ChatRestClient _rest;

    public ChatClient(Uri endpoint, CommunicationTokenCredential communicationTokenCredential)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        ArgumentNullException.ThrowIfNull(communicationTokenCredential);
        _rest = new ChatRestClient(endpoint, communicationTokenCredential);
    }

    public virtual ChatThreadClient GetChatThreadClient(string threadId)
    {
        ArgumentException.ThrowIfNullOrEmpty(threadId);
        return new ChatThreadClient(threadId, _rest);
    }
}

public class ChatThreadClient
{
    private readonly ChatRestClient _rest;

    internal ChatThreadClient(string threadId, ChatRestClient rest)
    {
        Id = threadId;
        _rest = rest;
    }

    public string Id { get; }

    private string MessagesPath => $"chat/threads/{Uri.EscapeDataString(Id)}/messages";

    public virtual async Task<Response<SendChatMessageResult>> SendMessageAsync(string content,
        ChatMessageType type = default, string? senderDisplayName = null, CancellationToken cancellationToken = default)
    {
        var body = new
        {
            content,
            senderDisplayName,
            type = type == default ? ChatMessageType.Text.ToString() : type.ToString(),
            metadata = new Dictionary<string, string>()
        };
        var (response, json) = await _rest.SendAsync(HttpMethod.Post, _rest.Url(MessagesPath), body, cancellationToken);
        using (json)
        {
            return Response.FromValue(new SendChatMessageResult(json!.RootElement.GetProperty("id").GetString()!), response);
        }
    }

    public virtual AsyncPageable<ChatMessage> GetMessagesAsync(DateTimeOffset? startTime = null, CancellationToken cancellationToken = default) =>
        new ChatMessagePageable(this, startTime, cancellationToken);

    private async Task<Page<ChatMessage>> GetMessagesPageAsync(string? nextLink, DateTimeOffset? startTime, int? pageSize,
        CancellationToken cancellationToken)
    {
        Uri url;
        if (nextLink != null)
        {
            url = _rest.Url(nextLink);
        }
        else
        {
            var query = new List<string>();
            if (pageSize != null)
                query.Add($"maxPageSize={pageSize}");
            if (startTime != null)
                query.Add($"startTime={Uri.EscapeDataString(startTime.Value.ToString("o"))}");
            url = _rest.Url(MessagesPath + (query.Count > 0 ? "?" + string.Join('&', query) : string.Empty));
        }

        var (response, json) = await _rest.SendAsync(HttpMethod.Get, url, null, cancellationToken);
        using (json)
        {
            var root = json!.RootElement;
            var messages = root.GetProperty("value").EnumerateArray().Select(ToChatMessage).ToList();
            var next = root.TryGetProperty("nextLink", out var link) && link.ValueKind == JsonValueKind.String ? link.GetString() : null;
            return Page<ChatMessage>.FromValues(messages, string.IsNullOrEmpty(next) ? null : next, response);
        }
    }

    private static ChatMessage ToChatMessage(JsonElement m)
    {
        string? Text(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

        m.TryGetProperty("content", out var content);
        CommunicationIdentifier? sender = null;
        if (m.TryGetProperty("senderCommunicationIdentifier", out var senderJson) && senderJson.ValueKind == JsonValueKind.Object)
        {
            senderJson.TryGetProperty("communicationUser", out var user);
            // A sender with only a raw id still becomes a CommunicationUserIdentifier in this
            // stub. The library returns the matching identifier kind, such as a phone number or
            // Teams user, or an unknown identifier.
            var id = Text(user, "id") ?? Text(senderJson, "rawId");
            if (!string.IsNullOrEmpty(id))
                sender = new CommunicationUserIdentifier(id);
        }

        return new ChatMessage(
            Text(m, "id")!,
            new ChatMessageType(Text(m, "type") ?? ChatMessageType.Text.ToString()),
            Text(m, "sequenceId")!,
            new ChatMessageContent(Text(content, "message")),
            Text(m, "senderDisplayName"),
            m.GetProperty("createdOn").GetDateTimeOffset(),
            sender);
    }

    private sealed class ChatMessagePageable(ChatThreadClient client, DateTimeOffset? startTime, CancellationToken cancellationToken)
        : AsyncPageable<ChatMessage>(cancellationToken)
    {
        public override async IAsyncEnumerable<Page<ChatMessage>> AsPages(string? continuationToken = null, int? pageSizeHint = null)
        {
            do
            {
                var page = await client.GetMessagesPageAsync(continuationToken, startTime, pageSizeHint, CancellationToken);
                yield return page;
                continuationToken = page.ContinuationToken;
            } while (!string.IsNullOrEmpty(continuationToken));
        }
    }
}

internal sealed class ChatRestClient(Uri endpoint, CommunicationTokenCredential credential)
{
    private readonly HttpClient _http = new();
    private readonly string _base = endpoint.AbsoluteUri.TrimEnd('/') + "/";

    /// <summary>
    /// URLs built here carry no api-version query parameter, which the library's client adds to its
    /// requests.
    /// </summary>
    public Uri Url(string pathOrLink) => new(new Uri(_base), pathOrLink);

    public async Task<(Response Response, JsonDocument? Json)> SendAsync(HttpMethod method, Uri url, object? body,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, url);
        var token = await credential.GetTokenAsync(cancellationToken);
        request.Headers.Authorization = new("Bearer", token.Token);
        if (body != null)
            request.Content = JsonContent.Create(body, options: new JsonSerializerOptions(JsonSerializerDefaults.Web));

        // Sent once over a plain HttpClient. This stub has no retry, unlike the library's
        // pipeline, which retries failed or throttled requests.
        var message = await _http.SendAsync(request, cancellationToken);
        var bytes = await message.Content.ReadAsByteArrayAsync(cancellationToken);
        var response = new HttpMessageResponse(message, bytes);
        if (!message.IsSuccessStatusCode)
            throw new RequestFailedException(response);

        return (response, bytes.Length > 0 ? JsonDocument.Parse(bytes) : null);
    }
}

internal sealed class HttpMessageResponse(HttpResponseMessage message, byte[] content) : Response
{
    public override int Status => (int)message.StatusCode;
    public override string ReasonPhrase => message.ReasonPhrase ?? string.Empty;
    public override Stream? ContentStream { get; set; } = new MemoryStream(content, writable: false);
    public override string ClientRequestId { get; set; } = string.Empty;
    public override void Dispose() => message.Dispose();

    private IEnumerable<KeyValuePair<string, IEnumerable<string>>> Headers =>
        message.Headers.Concat(message.Content.Headers);

    protected override bool TryGetHeader(string name, out string? value)
    {
        value = TryGetHeaderValues(name, out var values) ? string.Join(",", values!) : null;
        return value != null;
    }

    protected override bool TryGetHeaderValues(string name, out IEnumerable<string>? values)
    {
        values = Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        return values != null;
    }

    protected override bool ContainsHeader(string name) => TryGetHeaderValues(name, out _);

    protected override IEnumerable<HttpHeader> EnumerateHeaders() =>
        Headers.Select(h => new HttpHeader(h.Key, string.Join(",", h.Value)));
}
