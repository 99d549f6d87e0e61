/*
 * Contract for signing in, signing out and refreshing an Identity against identity provider
 * settings; sign-in and sign-out each have a single call and a create-request and complete pair.
 */
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services.Models.Identity;

public interface IAuthenticationProvider
{
    Task<Identity> AuthorizeAsync(IdpSettings idp);

    Task<string?> CreateAuthorizationRequestAsync(IdpSettings idp);

    Task<Identity> CompleteAuthorizationAsync(string response);

    Task<Identity> RevokeAsync(IdpSettings idp, string idTokenHint = "");

    Task<string?> CreateRevocationRequestAsync(IdpSettings idp, string idTokenHint = "");

    Task<Identity> CompleteRevocationAsync();

    Task<Identity> RefreshIdentityAsync(Identity identity);
}
