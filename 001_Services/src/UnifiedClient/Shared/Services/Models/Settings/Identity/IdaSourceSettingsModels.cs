/*
 * Names of authentication providers; nameof makes each value equal its constant's name, so Msal is
 * "Msal".
 */
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models.Settings.Identity;

public static class AuthenticationProviderNames
{
    public const string Msal = nameof(Msal);
    public const string IdentityModel = nameof(IdentityModel);
}
