/*
 * Signs in, signs out and refreshes tokens through an MSAL public client application, which holds
 * the account and token cache. The split request/complete methods of the provider interface throw
 * NotSupportedException. One application is created on first use and reused for this provider's
 * lifetime.
 */
using Microsoft.Identity.Client;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Identity;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services
{
    public class MsalAuthProvider : IMsalAuthProvider
    {
        /// <summary>
        /// Built from the IdpSettings of the first call; later calls reuse it whatever settings
        /// they pass.
        /// </summary>
        private IPublicClientApplication _pca;
        private readonly IParentActivityOrWindowProvider _parentActivityOrWindowProvider;
        private readonly IPublicClientApplicationFactory _pcaFactory;
        
        public MsalAuthProvider(IPublicClientApplicationFactory pcaFactory, IParentActivityOrWindowProvider parentActivityOrWindowProvider)
        {
            _pcaFactory = pcaFactory;
            _parentActivityOrWindowProvider = parentActivityOrWindowProvider;
        }

        public async Task<Identity> AuthorizeAsync(IdpSettings idp)
        {
            var pca = CreatePublicClientApplication(idp);
            // Shows MSAL's interactive prompt for the provider's default scopes and maps the
            // result to an Identity.
            var result = await pca.AcquireTokenInteractive(idp.DefaultScopes).ExecuteAsync();
            return CreateIdentity(result, idp);
        }

        public Task<string?> CreateAuthorizationRequestAsync(IdpSettings idp)
        {
            throw new NotSupportedException();
        }
        public Task<Identity> CompleteAuthorizationAsync(string response)
        {
            throw new NotSupportedException();
        }

        public async Task<Identity> RevokeAsync(IdpSettings idp, string idTokenHint = "")
        {
            var pca = CreatePublicClientApplication(idp);
            var accounts = await pca.GetAccountsAsync();
            // Removes the first cached account from MSAL's cache; the Identity holding only the
            // Idp marks the sign-out.
            await pca.RemoveAsync(accounts.FirstOrDefault());
            return new Identity { Idp = idp }; //clear identity
        }

        public Task<string?> CreateRevocationRequestAsync(IdpSettings idp, string idTokenHint = "")
        {
            throw new NotSupportedException();
        }
        public Task<Identity> CompleteRevocationAsync()
        {
            throw new NotSupportedException();
        }

        public async Task<Identity> RefreshIdentityAsync(Identity identity)
        {
            var pca = CreatePublicClientApplication(identity.Idp);
            // Silent acquisition uses the first cached account, so it succeeds only when an
            // earlier sign-in left an account in this application's cache.
            var account = (await pca.GetAccountsAsync()).FirstOrDefault();
            var result = await pca.AcquireTokenSilent(identity.Idp.DefaultScopes, account).ExecuteAsync();
            return CreateIdentity(result, identity.Idp);
        }

        private IPublicClientApplication CreatePublicClientApplication(IdpSettings idp)
        {
            return _pca ??= _pcaFactory.Create(idp, _parentActivityOrWindowProvider.ParentActivityOrWindow);
        }

        /// <summary>
        /// RefreshToken stays empty because MSAL keeps refresh tokens in its own cache and
        /// RefreshIdentityAsync renews through AcquireTokenSilent.
        /// </summary>
        private static Identity CreateIdentity(AuthenticationResult result, IdpSettings idp)
        {
            return new Identity {
                AccessToken = result.AccessToken,
                RefreshToken = String.Empty,
                IdentityToken = result.IdToken,
                AccessTokenExpiration = result.ExpiresOn,
                User = result.ClaimsPrincipal,
                Idp = idp
            };
        }
    }
}
