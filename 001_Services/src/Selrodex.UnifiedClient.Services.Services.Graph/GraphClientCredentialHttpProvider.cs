using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Services.Graph;

/// <summary>
/// Sends Graph requests through the GRAPH_APP_API client, whose handler adds the application's (client credential) token.
/// The response is returned whatever its status, for the caller to read.
/// </summary>
public class GraphClientCredentialHttpProvider(IHttpClientFactory httpClientFactory) : IHttpProvider
{
    private readonly HttpClient _httpClient = httpClientFactory.CreateClient("GRAPH_APP_API");

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request) =>
        SendAsync(request, HttpCompletionOption.ResponseContentRead, CancellationToken.None);

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, HttpCompletionOption completionOption, CancellationToken cancellationToken) =>
        _httpClient.SendAsync(request, completionOption, cancellationToken);
}
