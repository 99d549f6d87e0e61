/*
 * Returns a token string for scopes; AnalyticsWebProvider treats a null or empty result as
 * failure.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IClientCredentialTokenProvider
{
    Task<string> GetAccessTokenAsync(string[] scopes, string? userToken = null);

    Task<bool> HasPermissionsAsync(string[] scopes, string[] permissions, string? userToken = null);
}
