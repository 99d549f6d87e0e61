/*
 * Token details: an optional endpoint Uri plus id, token and chat API version strings that start
 * empty.
 */
namespace Selrodex.UnifiedClient.Services.Models.Token;

public class TokenModel
{
    public Uri? Endpoint { get; set; }

    public string Id { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public string ChatApiVersion { get; set; } = string.Empty;
}
