/*
 * Start and Complete method pairs for authorization and revocation against an IdpSettings
 * provider, plus identity refresh. Authorization completes from a response string, the request
 * strings are exposed as properties, and idTokenHint defaults to empty.
 */
using Selrodex.UnifiedClient.Services.Models.Identity;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services;

public interface IAuthenticationService : IServiceBase
{
    string AuthorizationRequest { get; }

    string RevocationRequest { get; }

    Task StartAuthorizationAsync(IdpSettings idp);

    Task CompleteIdentityAuthorizationAsync(string response);

    Task StartRevocationAsync(IdpSettings idp, string idTokenHint = "");

    Task CompleteIdentityRevocationAsync();

    Task StartRefreshIdentityAsync(Identity identity);
}
