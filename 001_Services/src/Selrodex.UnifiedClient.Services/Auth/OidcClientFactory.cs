/*
 * Builds an OidcClient from identity provider settings: authority, client id, scopes, redirect
 * URIs and discovery validation flags.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services
{
    public class OidcClientFactory : IOidcClientFactory
    {
        public OidcClient Create(IdpSettings idp, IBrowser? browser = null)
        {
            // Browser stays null for callers that open URLs themselves; issuer and endpoint checks
            // on discovery follow the per-provider flags.
            return new OidcClient(new OidcClientOptions {
                Authority = idp.Authority,
                ClientId = idp.ClientId,
                Scope = idp.DefaultScopesString,
                RedirectUri = idp.RedirectUri,
                PostLogoutRedirectUri = idp.PostLogoutRedirectUri,
                Browser = browser,
                Policy = {
                    Discovery = {
                        ValidateIssuerName = idp.ValidateIssuerName,
                        ValidateEndpoints = idp.ValidateEndpoints
                    }
                }
            });
        }
    }
}
