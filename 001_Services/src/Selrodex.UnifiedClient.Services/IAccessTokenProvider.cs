/*
 * Returns an access token string for a given IdentityType, asynchronously.
 */
namespace Selrodex.UnifiedClient.Services;

public interface IAccessTokenProvider
{
    Task<string> GetAccessTokenAsync(IdentityType type);
}
