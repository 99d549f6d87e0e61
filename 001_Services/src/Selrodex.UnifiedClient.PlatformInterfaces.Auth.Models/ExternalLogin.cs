namespace Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;

/// <summary>Tokens of an external identity provider that the user signed in with.</summary>
public record ExternalLogin
{
    public string? ApplicationId { get; init; }

    public string Authority { get; init; } = string.Empty;

    public string AccessToken { get; init; } = string.Empty;

    public string? RefreshToken { get; init; }

    public string? IdToken { get; init; }

    public DateTimeOffset ExpiresAt { get; init; }

    public string? Scope { get; init; }
}
