using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Speech;

/// <summary>
/// Speech token provider for the Speech JavaScript client. This acquires the static Speech token directly instead of a
/// token service.
/// </summary>
/// <remarks>
/// Initializes a new instance of the <see cref="InsecureTokenProvider"/> class.
/// </remarks>
/// <param name="subscriptionKey">A unique Microsoft Speech subscription key.</param>
/// <param name="region">The Azure region of the Microsoft Speech service.</param>
public class InsecureTokenProvider(string subscriptionKey, string region) : ITokenProvider
{
    private readonly string _subscriptionKey = subscriptionKey;
    private readonly string _region = region;

    /// <summary>
    /// Gets a (new) token for the Speech service transaction.
    /// </summary>
    /// <param name="cancellationToken">A <see cref="CancellationToken"/> for cancelling the request.</param>
    /// <returns>
    /// A <see cref="Task"/> that represents the asynchronous get token operation. The task contains the token.
    /// </returns>
    public async Task<string> GetTokenAsync(CancellationToken cancellationToken)
    {
        var uri = $"https://{_region}.api.cognitive.microsoft.com/sts/v1.0/issueToken";
        using var client = new HttpClient();

        client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", _subscriptionKey);
        client.BaseAddress = new UriBuilder(uri).Uri;

        var tokenProvider = new TokenProvider(client);
        return await tokenProvider.GetTokenAsync(cancellationToken);
    }
}
