namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>The OpenID Connect identity provider the app signs in with.</summary>
public class OidcSettings
{
    public string Authority { get; set; } = string.Empty;
}
