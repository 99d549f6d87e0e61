using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings.Identity;

/// <summary>
/// Represents settings for the identity service.
/// </summary>
public class IdentityServiceSettings
{
    /// <summary>
    /// Gets or initializes the settings for the Flow IDP.
    /// </summary>
    public IdpSettings FlowIdpSettings { get; init; } = new();

    /// <summary>
    /// Gets or initializes the settings for the Microsoft IDP.
    /// </summary>
    public IdpSettings MicrosoftIdpSettings { get; init; } = new();
}
