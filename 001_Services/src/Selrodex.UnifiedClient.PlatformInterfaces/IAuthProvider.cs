using System.Security.Claims;
using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;

namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Signs the user in and out on the platform and reads the signed-in user's claims.</summary>
public interface IAuthProvider
{
    event EventHandler? SilentLoginCompleted;

    void ConfigureAuthProvider(OidcSettings settings);

    Task<ClaimsPrincipal?> GetClaimsPrincipalAsync(CancellationToken cancellationToken = default);

    Task LoginAsync(AcrValues acrValues, CancellationToken cancellationToken = default);

    Task LogoutAsync(string sessionId, CancellationToken cancellationToken = default);

    Task<string?> GetAccessTokenAsync();
}
