/*
 * Wraps the OIDC settings, starting from a new OidcSettings instance.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class AuthServiceSettings
{
    public OidcSettings Oidc { get; init; } = new OidcSettings();
}
