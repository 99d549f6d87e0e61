/*
 * Declares a factory that builds an MSAL public client application from IdpSettings, with an
 * optional parent activity or window.
 */
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;
using Microsoft.Identity.Client;

namespace Selrodex.UnifiedClient.Services
{
    public interface IPublicClientApplicationFactory
    {
        IPublicClientApplication Create(IdpSettings idp, object parentActivityOrWindow = null);
    }
}
