/*
 * Coordinates sign-in, sign-out and token refresh, choosing the MSAL or IdentityModel provider by
 * the Idp's provider name. Each outcome is announced as an IdentityMessage through the messenger.
 * The Start methods try a one-call flow first. On any exception they fall back to building a
 * request URL, exposed through the observable AuthorizationRequest or RevocationRequest property.
 * The Complete methods finish that flow with the provider chosen by the stored last provider name.
 * Exceptions are written to the console and not rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models.Identity;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services
{
    public partial class AuthenticationService : ServiceBase, IAuthenticationService
    { 
        private const string Context = "AuthenticationService";
        private readonly IAuthenticationProvider _identityModelAuthProvider;
        private readonly IAuthenticationProvider _msalAuthProvider;
        private readonly IStateManager _stateManager;

        /// <summary>
        /// The toolkit generates an AuthorizationRequest property with change notification from
        /// this field; a non-empty value is the provider's start URL.
        /// </summary>
        [ObservableProperty]
        private string _authorizationRequest = String.Empty;

        [ObservableProperty]
        private string _revocationRequest = String.Empty;

        public AuthenticationService(
            IIdentityModelAuthProvider identityModelAuthProvider,
            IMsalAuthProvider msalAuthProvider,
            IStateManager stateManager,
            IBaseServices baseServices)
            : base(baseServices)
        {
            _identityModelAuthProvider = identityModelAuthProvider;
            _msalAuthProvider = msalAuthProvider;
            _stateManager = stateManager;
        }

        public async Task StartAuthorizationAsync(IdpSettings idp)
        {
            try {
                await ClearRequestsAsync();
                // Any failure here, including a login error the provider turns into an exception,
                // falls through to the request-URL path below.
                var identity = await SelectAuthenticationProvider(idp.AuthenticationProviderName).AuthorizeAsync(idp);
                SendAuthenticationMessage(IdentityMessageType.Authorized, identity);
            }
            catch (Exception ex) {
                Console.WriteLine($"StartAuthorizationAsync: {ex.Message}");
                // With the MSAL provider this fallback throws NotSupportedException, which
                // CreateAuthorizationRequestAsync logs, leaving AuthorizationRequest empty.
                await CreateAuthorizationRequestAsync(idp);
            }
        }
        
        public async Task CreateAuthorizationRequestAsync(IdpSettings idp)
        {
            try {
                await ClearRequestsAsync();
                // ClearRequestsAsync runs first, so a failing provider leaves the property empty
                // rather than holding an older URL.
                AuthorizationRequest = await SelectAuthenticationProvider(idp.AuthenticationProviderName).CreateAuthorizationRequestAsync(idp);
            }
            catch (Exception ex) {
                Console.WriteLine($"CreateAuthorizationRequestAsync: {ex.Message}");
            }
        }
        
        public async Task CompleteIdentityAuthorizationAsync(string response)
        {
            try {
                // An unset name comes back as empty, and the selector below maps empty to the
                // IdentityModel provider.
                var lastAuthenticationProviderName = await GetLastAuthenticationProviderName();
                var identity = await SelectAuthenticationProvider(lastAuthenticationProviderName).CompleteAuthorizationAsync(response);
                SendAuthenticationMessage(IdentityMessageType.Authorized, identity);
            }
            catch (Exception ex) {
                Console.WriteLine($"CompleteAuthorizationAsync: {ex.Message}");
            }
            finally {
                // Runs on success and failure alike, so both request URLs are empty once
                // completion has been tried.
                await ClearRequestsAsync();
            }
        }

        public async Task StartRevocationAsync(IdpSettings idp, string idTokenHint = "")
        {
            try {
                await ClearRequestsAsync();
                var identity = await SelectAuthenticationProvider(idp.AuthenticationProviderName).RevokeAsync(idp, idTokenHint);
                SendAuthenticationMessage(IdentityMessageType.Revoked, identity);
            }
            catch (Exception ex) {
                Console.WriteLine($"StartRevocationAsync: {ex.Message}");
                // Same fallback as sign-in: a failed direct logout becomes a revocation URL in
                // RevocationRequest.
                await CreateRevocationRequestAsync(idp, idTokenHint);
            }
        }

        public async Task CreateRevocationRequestAsync(IdpSettings idp, string idTokenHint)
        {
            try {
                await ClearRequestsAsync();
                RevocationRequest = await SelectAuthenticationProvider(idp.AuthenticationProviderName).CreateRevocationRequestAsync(idp, idTokenHint);
            }
            catch (Exception ex) {
                Console.WriteLine($"CreateRevocationRequestAsync: {ex.Message}");
            }
        }
        
        public async Task CompleteIdentityRevocationAsync()
        {
            try {
                var lastAuthenticationProviderName = await GetLastAuthenticationProviderName();
                var identity = await SelectAuthenticationProvider(lastAuthenticationProviderName).CompleteRevocationAsync();
                SendAuthenticationMessage(IdentityMessageType.Revoked, identity);
            }
            catch (Exception ex) {
                Console.WriteLine($"CompleteRevocationAsync: {ex.Message}");
            }
            finally {
                await ClearRequestsAsync();
            }
        }

        public async Task StartRefreshIdentityAsync(Identity identity)
        {
            try {
                var refreshedIdentity = await SelectAuthenticationProvider(identity.Idp.AuthenticationProviderName).RefreshIdentityAsync(identity);
                SendAuthenticationMessage(IdentityMessageType.Refreshed, refreshedIdentity);
            }
            catch (Exception ex) {
                Console.WriteLine($"StartRefreshIdentityAsync: {ex.Message}");
                // A failed refresh is reported as Revoked with an identity holding only the Idp,
                // the same shape the providers return on sign-out.
                SendAuthenticationMessage(IdentityMessageType.Revoked, new Identity { Idp = identity.Idp });
            }
        }

        private void SendAuthenticationMessage(IdentityMessageType type, Identity identity)
        {
            MessengerService.Send(new IdentityMessage { Type = type, Identity = identity! });
        }

        private async Task ClearRequestsAsync()
        {
            // Resets both request properties and stores an empty last provider name, which the
            // selector maps to IdentityModel.
            RevocationRequest = String.Empty;
            AuthorizationRequest = String.Empty;
            await SaveLastAuthenticationProviderName(String.Empty);
        }

        private async Task SaveLastAuthenticationProviderName(string name)
        {
            await _stateManager.SetItemAsync("LastAuthenticationProviderName", name, Context);
        }

        private async Task<string> GetLastAuthenticationProviderName()
        {
            return await _stateManager.GetItemAsync("LastAuthenticationProviderName", String.Empty, Context);
        }

        private IAuthenticationProvider SelectAuthenticationProvider(string authenticationProviderName)
        {
            // Only the exact, case-sensitive name "Msal" selects MSAL; any other value, including
            // empty, selects IdentityModel.
            return authenticationProviderName switch {
                "Msal" => _msalAuthProvider,
                _ => _identityModelAuthProvider,
            };
        }
    }
}
