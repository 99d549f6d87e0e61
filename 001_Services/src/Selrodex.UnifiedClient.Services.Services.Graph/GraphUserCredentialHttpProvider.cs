using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

/// <summary>
/// Sends Graph requests through the GRAPH_USER_API client, whose handler adds the signed-in user's delegated Microsoft token.
/// The response is returned whatever its status, for the caller to read.
/// </summary>
public class GraphUserCredentialHttpProvider(IHttpClientFactory httpClientFactory) : IHttpProvider
{
    private readonly HttpClient _httpClient = httpClientFactory.CreateClient("GRAPH_USER_API");

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) =>
        SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken) =>
        _httpClient.SendAsync(request, completionOption, cancellationToken);
}
