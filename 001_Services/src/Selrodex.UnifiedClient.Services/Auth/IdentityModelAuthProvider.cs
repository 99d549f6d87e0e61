/*
 * Signs users in and out against an OpenID Connect provider through IdentityModel.OidcClient, in
 * two styles. One is a single call that drives a browser under a timeout. The other is split: one
 * call returns a start URL, and a later call finishes with the provider's response. Between those
 * calls an InFlightState record sits in the state manager under a fixed key and context. Every
 * start call clears it, and each completion reads it, checks its kind, then clears it in a finally
 * block. Error strings in library results become exceptions through Guard checks.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IBrowser = IdentityModel.OidcClient.Browser.IBrowser;
using IdentityModel.OidcClient.Results;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.Identity;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;
using CommunityToolkit.Diagnostics;

namespace Selrodex.UnifiedClient.Services
{
    public class IdentityModelAuthProvider : IIdentityModelAuthProvider
    {
        private const string Context = "IdentityModelAuthProvider";
        /// <summary>
        /// Timeouts in milliseconds: 5 seconds for the hidden logout, 60 seconds for an interactive
        /// login.
        /// </summary>
        private const int LogoutTimeoutMS = 5000;
        private const int LoginTimeoutMS = 60000;
        public enum InFlightType { Authorizing = 0, Revoking = 1 };
        /// <summary>
        /// Data kept between creating a request and completing it. Authorizing states carry the
        /// AuthorizeState from PrepareLoginAsync; Revoking states carry none.
        /// </summary>
        public class InFlightState
        {
            public IdpSettings Idp { get; init; } = new IdpSettings();
            public InFlightType Type { get; init; }
            public AuthorizeState? AuthorizeState { get; init; }
            /// <summary>
            /// Defaults to MaxValue, so a state saved without an expiration never counts as
            /// expired.
            /// </summary>
            public DateTimeOffset Expiration { get; init; } = DateTimeOffset.MaxValue;
            public bool Expired => Expiration < DateTimeOffset.Now;
            /// <summary>
            /// An Authorizing state needs a non-blank start URL, and a Revoking state must carry no
            /// AuthorizeState. A record mixing the two fails both checks and so fails IsValid.
            /// </summary>
            public bool IsValidAuthorizingState => Type == InFlightType.Authorizing && AuthorizeState != null && !String.IsNullOrWhiteSpace(AuthorizeState.StartUrl) && !Expired;
            public bool IsValidRevokingState => Type == InFlightType.Revoking && AuthorizeState == null && !Expired;
            public bool IsValid => IsValidAuthorizingState || IsValidRevokingState;
        }
        private readonly IStateManager _stateManager;
        private readonly IOidcClientFactory _oidcClientFactory;
        private readonly IBrowser _browser;
        
        public IdentityModelAuthProvider(IStateManager stateManager, IOidcClientFactory oidcClientFactory, IBrowser browser)
        {
            _stateManager = stateManager;
            _oidcClientFactory = oidcClientFactory;
            _browser = browser;
        }

        public async Task<Identity> AuthorizeAsync(IdpSettings idp)
        {
            // Clears any half-finished split flow so a later completion call cannot pick up stale
            // state.
            await ResetAsync();
            
            var client = _oidcClientFactory.Create(idp, _browser);
            
            var cts = new CancellationTokenSource();
            cts.CancelAfter(LoginTimeoutMS);

            var result = await client.LoginAsync(new LoginRequest(), cts.Token);
            // Guard.IsNullOrWhiteSpace throws unless Error is blank, so a provider error becomes
            // an exception instead of an identity.
            Guard.IsNullOrWhiteSpace(result.Error, nameof(result.Error));
            
            return ToIdentity(result, idp);
        }

        public async Task<string?> CreateAuthorizationRequestAsync(IdpSettings idp)
        {
            await ResetAsync();

            // No browser is given: the caller opens the returned start URL and passes the redirect
            // response to CompleteAuthorizationAsync.
            var client = _oidcClientFactory.Create(idp);
            var authorizeState = await client.PrepareLoginAsync();

            // Saved after PrepareLoginAsync because the AuthorizeState it returns is needed to
            // process the response later.
            await SaveInFlightState(new InFlightState {
                Type = InFlightType.Authorizing,
                AuthorizeState = authorizeState,
                Idp = idp
            });

            return authorizeState.StartUrl;
        }

        public async Task<Identity> CompleteAuthorizationAsync(string response)
        {
            try {
                // An invalid or expired stored state is cleared and returned as null, so the
                // IsNotNull guard below throws.
                var inFlightState = await GetAndValidateInFlightState();

                Guard.IsNotNull(inFlightState, nameof(inFlightState));
                Guard.IsTrue(inFlightState!.IsValidAuthorizingState, nameof(inFlightState.IsValidAuthorizingState));

                var client = _oidcClientFactory.Create(inFlightState.Idp);
                var result = await client.ProcessResponseAsync(response, inFlightState.AuthorizeState!);
                Guard.IsNullOrWhiteSpace(result.Error, nameof(result.Error));

                return ToIdentity(result, inFlightState.Idp);
            }
            finally {
                // Runs on success and failure alike, so each prepared request can be completed at
                // most once.
                await ResetAsync();
            }
        }

        public async Task<Identity> RevokeAsync(IdpSettings idp, string idTokenHint = "")
        {
            await ResetAsync();

            var client = _oidcClientFactory.Create(idp, _browser);

            var cts = new CancellationTokenSource();
            cts.CancelAfter(LogoutTimeoutMS);

            var logoutRequest = new LogoutRequest {
                IdTokenHint = idTokenHint,
                BrowserDisplayMode = IdentityModel.OidcClient.Browser.DisplayMode.Hidden
            };
            
            var result = await client.LogoutAsync(logoutRequest, cts.Token);
            // Once the 5-second timeout has fired, an error in the result is not checked and the
            // cleared identity is still returned.
            if (!cts.IsCancellationRequested) {
                Guard.IsNullOrWhiteSpace(result.Error, nameof(result.Error));
            }

            return new Identity { Idp = idp }; //clear identity
        }

        public async Task<string?> CreateRevocationRequestAsync(IdpSettings idp, string idTokenHint = "")
        {
            await ResetAsync();

            // Stored before the logout URL is built; it holds only the Idp, which
            // CompleteRevocationAsync hands back.
            await SaveInFlightState(new InFlightState {
                Type = InFlightType.Revoking,
                Idp = idp
            });

            var client = _oidcClientFactory.Create(idp);
            var logoutRequest = new LogoutRequest { IdTokenHint = idTokenHint };
            return await client.PrepareLogoutAsync(logoutRequest);
        }

        public async Task<Identity> CompleteRevocationAsync()
        {
            try {
                var inFlightState = await GetAndValidateInFlightState();

                Guard.IsNotNull(inFlightState, nameof(inFlightState));
                // A stored Authorizing state fails this check, so completing a revocation after
                // starting an authorization throws.
                Guard.IsTrue(inFlightState!.IsValidRevokingState, nameof(inFlightState.IsValidRevokingState));

                return new Identity { Idp = inFlightState.Idp }; //return identity with just Idp
            }
            finally {
                await ResetAsync();
            }
        }

        public async Task<Identity> RefreshIdentityAsync(Identity identity)
        {
            var client = _oidcClientFactory.Create(identity.Idp);
            var result = await client.RefreshTokenAsync(identity.RefreshToken);
            Guard.IsNullOrWhiteSpace(result.Error, nameof(result.Error));

            return ToIdentity(result, identity);
        }

        private async Task ResetAsync()
        {
            await SaveInFlightState(null);
        }

        private async Task SaveInFlightState(InFlightState? state)
        {
            await _stateManager.SetItemAsync(nameof(InFlightState), state, Context);
        }

        private async Task<InFlightState?> GetAndValidateInFlightState()
        {
            // Read under the same key and context that SaveInFlightState writes, with null as the
            // default when nothing is stored.
            var inFlightState = await _stateManager.GetItemAsync<InFlightState?>(nameof(InFlightState), null, Context);
            if (inFlightState != null && !inFlightState.IsValid) {
                Console.WriteLine("GetAndValidateInFlightState: Invalid in flight state.");
                await ResetAsync();
                inFlightState = null;
            }

            return inFlightState;
        }

        /// <summary>
        /// User and Idp are carried over from the old identity; only tokens and expiry come from
        /// the refresh result.
        /// </summary>
        private static Identity ToIdentity(RefreshTokenResult result, Identity identity)
        {
            return new Identity {
                User = identity.User,
                Idp = identity.Idp,
                AccessToken = result.AccessToken!,
                RefreshToken = result.RefreshToken!,
                IdentityToken = result.IdentityToken!,
                AccessTokenExpiration = result.AccessTokenExpiration
            };
        }

        private static Identity ToIdentity(LoginResult result, IdpSettings idp)
        {
            return new Identity {
                User = result.User,
                Idp = idp,
                AccessToken = result.AccessToken,
                RefreshToken = result.RefreshToken!,
                IdentityToken = result.IdentityToken!,
                AccessTokenExpiration = result.AccessTokenExpiration
            };
        }
    }
}
