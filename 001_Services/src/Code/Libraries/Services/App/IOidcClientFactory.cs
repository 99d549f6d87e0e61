/*
 * Declares a factory that builds an OidcClient from IdpSettings, with an optional IBrowser that
 * defaults to null.
 */
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;

namespace Selrodex.UnifiedClient.Services
{
    public interface IOidcClientFactory
    {
        OidcClient Create(IdpSettings idp, IBrowser browser = null);
    }
}
