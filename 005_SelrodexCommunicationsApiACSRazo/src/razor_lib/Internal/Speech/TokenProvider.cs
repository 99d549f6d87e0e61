using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Speech;

/// <summary>
/// Speech secure token provider wrapping HttpClient for retrieving the Speech token.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="TokenProvider"/> class.
/// </remarks>
/// <param name="httpClient">An instance of <see cref="HttpClient"/> to request a Speech token.</param>
/// <param name="requestUri">The request URI representing the Speech token service.</param>
public class TokenProvider(HttpClient httpClient, string requestUri = "") : ITokenProvider
{
    private readonly HttpClient _httpClient = httpClient;
    private readonly string _requestUri = requestUri;

    /// <summary>
    /// Gets a new token for the Speech service from the token service.
    /// </summary>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the request.</param>
    /// <returns>
    /// A <see cref="Task"/> that represents the asynchronous get token operation. The task contains the token.
    /// </returns>
    public async Task<string> GetTokenAsync(CancellationToken cancellationToken)
    {
        using var httpResponseMessage = await _httpClient.PostAsync(_requestUri, null, cancellationToken);

        // Get the JSON response from the token service and return it.
        if (httpResponseMessage.IsSuccessStatusCode)
        {
            return await httpResponseMessage.Content.ReadAsStringAsync(cancellationToken);
        }

        throw new HttpRequestException($"Could not retrieve token. Error: {httpResponseMessage.StatusCode}");
    }
}
