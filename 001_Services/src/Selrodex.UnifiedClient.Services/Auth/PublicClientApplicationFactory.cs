/*
 * Builds an MSAL public client application from the provider's client id, redirect URI and
 * authority.
 */
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;
using Microsoft.Identity.Client;

namespace Selrodex.UnifiedClient.Services
{
    public class PublicClientApplicationFactory : IPublicClientApplicationFactory
    {
        public IPublicClientApplication Create(IdpSettings idp, object? parentActivityOrWindow = null)
        {
            // The lambda returns the window or activity captured at creation each time MSAL asks
            // for a parent.
            return PublicClientApplicationBuilder
                .Create(idp.ClientId)
                .WithRedirectUri(idp.RedirectUri)
                .WithAuthority(idp.Authority)
                .WithParentActivityOrWindow(() => { return parentActivityOrWindow; })
                .Build();
        }
    }
}
