/*
 * Holds the token API Url, init-only and empty by default.
 */
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.Services.Models.Settings;

public class AuthTokenApiSettings
{
    public string Url { get; init; } = string.Empty;
}
