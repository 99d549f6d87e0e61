using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;

namespace Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;

/// <summary>Reads the external login that the identity provider put in a claim.</summary>
public interface IExternalLoginProvider
{
    ExternalLogin? DeserializeExternalLoginClaim(string? claimValue);
}
