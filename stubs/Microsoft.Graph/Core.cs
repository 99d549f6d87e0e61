// Stands in for the Microsoft.Graph v4 client library (with its Microsoft.Graph.Core 2.x base): providers, options, requests, errors and JSON batching.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Microsoft.Graph;

public interface IAuthenticationProvider
{
    Task AuthenticateRequestAsync(HttpRequestMessage request);
}

public interface IHttpProvider
{
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);

    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken);
}

public interface IBaseClient
{
    string BaseUrl { get; }

    IAuthenticationProvider AuthenticationProvider { get; }

    IHttpProvider HttpProvider { get; }
}

public abstract class Option(string name, string value)
{
    public string Name { get; } = name;

    public string Value { get; } = value;
}

public class QueryOption(string name, string value) : Option(name, value);

public class HeaderOption(string name, string value) : Option(name, value);

public interface IBaseRequest
{
    IList<HeaderOption> Headers { get; }

    IList<QueryOption> QueryOptions { get; }

    HttpRequestMessage GetHttpRequestMessage();
}

public static class BaseRequestExtensions
{
    public static T Select<T>(this T request, string value) where T : IBaseRequest => request.Set("$select", value);

    public static T Filter<T>(this T request, string value) where T : IBaseRequest => request.Set("$filter", value);

    public static T OrderBy<T>(this T request, string value) where T : IBaseRequest => request.Set("$orderby", value);

    public static T Top<T>(this T request, int value) where T : IBaseRequest => request.Set("$top", value.ToString());

    public static T Skip<T>(this T request, int value) where T : IBaseRequest => request.Set("$skip", value.ToString());

    private static T Set<T>(this T request, string name, string value) where T : IBaseRequest
    {
        foreach (var old in request.QueryOptions.Where(o => o.Name == name).ToList())
            request.QueryOptions.Remove(old);
        request.QueryOptions.Add(new QueryOption(name, value));
        return request;
    }
}

/// <summary>A request to one Graph URL: its query and header options, authenticated and sent through the client's providers.</summary>
public class BaseRequest : IBaseRequest
{
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    public BaseRequest(string requestUrl, IBaseClient client, IEnumerable<Option>? options = null)
    {
        Client = client;
        var q = requestUrl.IndexOf('?');
        RequestUrl = q < 0 ? requestUrl : requestUrl[..q];
        if (q >= 0)
            foreach (var pair in requestUrl[(q + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)))
                QueryOptions.Add(new QueryOption(Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty));
        foreach (var option in options ?? [])
        {
            if (option is HeaderOption header) Headers.Add(header);
            else if (option is QueryOption query) QueryOptions.Add(query);
        }
    }

    public IBaseClient Client { get; }

    public string RequestUrl { get; }

    public string Method { get; set; } = "GET";

    public IList<HeaderOption> Headers { get; } = new List<HeaderOption>();

    public IList<QueryOption> QueryOptions { get; } = new List<QueryOption>();

    public HttpRequestMessage GetHttpRequestMessage()
    {
        var query = string.Join("&", QueryOptions.Select(o => o.Name + "=" + Uri.EscapeDataString(o.Value)));
        var message = new HttpRequestMessage(new HttpMethod(Method), query.Length == 0 ? RequestUrl : RequestUrl + "?" + query);
        foreach (var header in Headers)
            message.Headers.TryAddWithoutValidation(header.Name, header.Value);
        return message;
    }

    /// <summary>Sends the request (with an optional JSON body); the response is returned whatever its status.</summary>
    public async Task<HttpResponseMessage> SendRequestAsync(object? body, CancellationToken cancellationToken = default)
    {
        using var message = GetHttpRequestMessage();
        if (body != null)
            message.Content = body as HttpContent ?? new StringContent(JsonSerializer.Serialize(body, body.GetType(), Json), Encoding.UTF8, "application/json");
        await Client.AuthenticationProvider.AuthenticateRequestAsync(message);
        return await Client.HttpProvider.SendAsync(message, HttpCompletionOption.ResponseContentRead, cancellationToken);
    }

    /// <summary>Sends the request and reads the response body (a Graph error body too) as <typeparamref name="T"/>.</summary>
    public async Task<T?> SendAsync<T>(object? body, CancellationToken cancellationToken = default)
    {
        using var response = await SendRequestAsync(body, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        return string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, Json);
    }

    /// <summary>Gets one page of a collection (the "value" array); the rest of the answer, "@odata.nextLink" among it, goes to AdditionalData.</summary>
    protected async Task<TPage?> GetPageAsync<TItem, TPage>(CancellationToken cancellationToken) where TPage : CollectionPage<TItem>, new()
    {
        var response = await SendAsync<CollectionResponse<TItem>>(null, cancellationToken);
        if (response?.Value == null) return null;
        var page = new TPage { AdditionalData = response.AdditionalData };
        page.AddRange(response.Value);
        return page;
    }

    private sealed class CollectionResponse<T>
    {
        public List<T>? Value { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object>? AdditionalData { get; set; }
    }
}

public class CollectionPage<T> : List<T>
{
    public IDictionary<string, object>? AdditionalData { get; set; }

    internal string? NextLink => AdditionalData?.TryGetValue("@odata.nextLink", out var link) == true ? link?.ToString() : null;
}

/// <summary>
/// Only five codes are defined in this stub, while the SDK's GraphErrorCode enum lists many more.
/// </summary>
public enum GraphErrorCode
{
    AccessDenied,
    AuthenticationCancelled,
    AuthenticationFailure,
    InvalidRequest,
    NameAlreadyExists
}

/// <summary>
/// Only code and message are kept here; the SDK's Error also carries innerError, details, target
/// and additional data.
/// </summary>
public class Error
{
    [JsonPropertyName("code")]
    public string Code { get; set; } = string.Empty;

    [JsonPropertyName("message")]
    public string Message { get; set; } = string.Empty;
}

public class BatchRequestStep(string requestId, HttpRequestMessage request)
{
    public string RequestId { get; } = requestId;

    public HttpRequestMessage Request { get; } = request;
}

/// <summary>The steps of a JSON batch, each with its URL relative to the Graph version.</summary>
public class BatchRequestContent
{
    private const int MaxSteps = 20;

    private readonly Dictionary<string, BatchRequestStep> _steps = new();

    public bool AddBatchRequestStep(BatchRequestStep step)
    {
        if (_steps.Count >= MaxSteps) throw new ArgumentException($"A batch holds at most {MaxSteps} requests.");
        return _steps.TryAdd(step.RequestId, step);
    }

    internal HttpContent ToContent()
    {
        var requests = new JsonArray();
        foreach (var step in _steps.Values)
        {
            var uri = step.Request.RequestUri!.ToString();
            var version = uri.IndexOf("/v1.0/", StringComparison.OrdinalIgnoreCase);
            // Each step sends only its id, method and url; the SDK's batch content also writes the
            // step's headers, body and dependsOn.
            requests.Add(new JsonObject { ["id"] = step.RequestId, ["method"] = step.Request.Method.Method, ["url"] = version < 0 ? uri : uri[(version + 5)..] });
        }
        return new StringContent(new JsonObject { ["requests"] = requests }.ToJsonString(), Encoding.UTF8, "application/json");
    }
}

/// <summary>The answer of a JSON batch: one HTTP response per step id.</summary>
public class BatchResponseContent(HttpResponseMessage response)
{
    public async Task<Dictionary<string, HttpResponseMessage>> GetResponsesAsync()
    {
        var result = new Dictionary<string, HttpResponseMessage>();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Batch request failed with HTTP status {response.StatusCode}", null, response.StatusCode);
        var root = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        foreach (var item in root?["responses"]?.AsArray() ?? [])
        {
            var headers = item!["headers"]?.AsObject();
            var contentType = headers?.FirstOrDefault(h => h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).Value?.ToString();
            var body = item["body"];
            var message = new HttpResponseMessage((System.Net.HttpStatusCode)(int)item["status"]!)
            {
                Content = new StringContent(body is JsonValue v && v.TryGetValue(out string? s) ? s : body?.ToJsonString() ?? string.Empty)
            };
            message.Content.Headers.ContentType = contentType != null ? System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType) : null;
            foreach (var header in headers ?? [])
                if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    message.Headers.TryAddWithoutValidation(header.Key, header.Value?.ToString());
            result[item["id"]!.ToString()] = message;
        }
        return result;
    }
}
