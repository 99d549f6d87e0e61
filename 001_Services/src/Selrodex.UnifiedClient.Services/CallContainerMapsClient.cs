/*
 * Wraps the call container maps REST API over an injected HttpClient. Every path is relative, so
 * the client needs a base address. Get, post and put go through the generic SendAsync, which
 * attaches an optional CallContainerMap body, checks the status with EnsureSuccessAsync and
 * deserializes the reply. Delete checks only the status. Any non-success status, and any reply
 * that deserializes to null, surface as CallContainerMapsApiException with the numeric status.
 */
using System.Net.Http.Json;

namespace Selrodex.UnifiedClient.Services;

public class CallContainerMapsClient
{
    private const string BasePath = "callcontainermaps";

    private readonly HttpClient _httpClient;

    public CallContainerMapsClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<CallContainerMapsResponse> CallContainerMapsGetAsync(CancellationToken cancellationToken = default)
        => SendAsync<CallContainerMapsResponse>(HttpMethod.Get, BasePath, null, cancellationToken);

    /// <summary>
    /// Escapes the ID, so "a/b" becomes callcontainermaps/a%2Fb rather than two path segments.
    /// </summary>
    public Task<CallContainerMapResponse> CallContainerMapsGetAsync(string callId, CancellationToken cancellationToken = default)
        => SendAsync<CallContainerMapResponse>(HttpMethod.Get, $"{BasePath}/{Uri.EscapeDataString(callId)}", null, cancellationToken);

    public Task<CallContainerMapResponse> CallContainerMapsPostAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken = default)
        => SendAsync<CallContainerMapResponse>(HttpMethod.Post, BasePath, callContainerMap, cancellationToken);

    public Task<CallContainerMapResponse> CallContainerMapsPutAsync(CallContainerMap callContainerMap, CancellationToken cancellationToken = default)
        => SendAsync<CallContainerMapResponse>(HttpMethod.Put, BasePath, callContainerMap, cancellationToken);

    /// <summary>
    /// Reads no success body; the status check alone decides the outcome.
    /// </summary>
    public async Task CallContainerMapsDeleteAsync(string callId, CancellationToken cancellationToken = default)
    {
        using var response = await _httpClient.DeleteAsync($"{BasePath}/{Uri.EscapeDataString(callId)}", cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, CallContainerMap? body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body != null)
        {
            request.Content = JsonContent.Create(body);
        }

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);

        // A body that deserializes to null, such as the JSON literal null, throws with the success
        // status, for example 200.
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken)
            ?? throw new CallContainerMapsApiException("The response was empty.", (int)response.StatusCode);
    }

    /// <summary>
    /// On failure the body text goes into the message, as in "answered 404: ..."; on success the
    /// method returns without reading the body.
    /// </summary>
    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            throw new CallContainerMapsApiException($"The call container maps API answered {(int)response.StatusCode}: {content}", (int)response.StatusCode);
        }
    }
}

public class CallContainerMapResponse
{
    public CallContainerMap? CallContainerMap { get; set; }
}

/// <summary>
/// The list starts empty, so it stays non-null when the JSON omits the property.
/// </summary>
public class CallContainerMapsResponse
{
    public List<CallContainerMap> CallContainerMaps { get; set; } = new();
}
