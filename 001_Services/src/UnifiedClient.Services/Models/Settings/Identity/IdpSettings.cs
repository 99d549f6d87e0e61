using System;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.Settings.Identity;

/// <summary>
/// Represents settings for an Identity Provider.
/// </summary>
public class IdpSettings
{
    /// <summary>
    /// Gets the default scopes as a space-separated string.
    /// </summary>
    public string DefaultScopesString => string.Join(" ", DefaultScopes);

    /// <summary>
    /// Gets or initializes the type of the identity.
    /// </summary>
    public IdentityType Type { get; init; } = IdentityType.Unknown;

    /// <summary>
    /// Gets or initializes the URL of the Identity Provider.
    /// </summary>
    public string Authority { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the client ID of the Identity Provider.
    /// </summary>
    public string ClientId { get; init; } = string.Empty;

    /// <summary>
    /// Gets or sets the redirect URI of the Identity Provider.
    /// </summary>
    public string RedirectUri { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the post-logout redirect URI of the Identity Provider.
    /// </summary>
    public string PostLogoutRedirectUri { get; set; } = string.Empty;

    /// <summary>
    /// Gets or initializes the name of the authentication provider.
    /// </summary>
    public string AuthenticationProviderName { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the default scopes for the Identity Provider.
    /// </summary>
    public IReadOnlyList<string> DefaultScopes { get; init; } = new List<string>();

    /// <summary>
    /// Gets or initializes a value indicating whether the issuer name should be validated.
    /// </summary>
    public bool ValidateIssuerName { get; init; } = false;

    /// <summary>
    /// Gets or initializes a value indicating whether the endpoints should be validated.
    /// </summary>
    public bool ValidateEndpoints { get; init; } = false;

    /// <inheritdoc/>
    public override bool Equals(object? obj)
    {
        return obj is IdpSettings settings &&
               Type == settings.Type &&
               Authority == settings.Authority &&
               ClientId == settings.ClientId &&
               RedirectUri == settings.RedirectUri &&
               PostLogoutRedirectUri == settings.PostLogoutRedirectUri &&
               AuthenticationProviderName == settings.AuthenticationProviderName &&
               ValidateIssuerName == settings.ValidateIssuerName &&
               ValidateEndpoints == settings.ValidateEndpoints &&
               DefaultScopesString == settings.DefaultScopesString;
    }

    /// <inheritdoc/>
    public override int GetHashCode() => HashCode.Combine(Authority, ClientId, RedirectUri, PostLogoutRedirectUri, AuthenticationProviderName, ValidateIssuerName, ValidateEndpoints, DefaultScopesString);
}
