/*
 * Declares the identity service, which also provides access tokens through IAccessTokenProvider,
 * lists current identities, and lets callers check authentication, authorization and scopes or
 * start authorization and revocation for each IdentityType.
 */
using Selrodex.UnifiedClient.Services.Models.Identity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services
{
    public interface IIdentityService : IAccessTokenProvider, IServiceBase
    {
        IReadOnlyList<Identity> Identities { get; }

        bool IsAuthorized(IdentityType type);

        bool IsAuthorizedForScopes(IdentityType type, params string[] scopes);

        bool IsAuthenticated(IdentityType type);

        Task StartAuthorizationAsync(IdentityType type);

        Task StartRevocationAsync(IdentityType type);
    }
}
