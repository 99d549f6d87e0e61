/*
 * Holds a signed-in identity: the user principal, identity provider settings, tokens, access token
 * expiry and granted scope. The derived properties read these fields: expiry against the clock,
 * authentication from the identity token, authorization from the access token, and the scope list
 * from the space-separated Scope. Equality and hashing use the same seven stored fields.
 */
using System.Security.Claims;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;

namespace Selrodex.UnifiedClient.Services.Models.Identity;

public class Identity
{
    public Identity() { }

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="other"></param>
    public Identity(Identity other)
    {
        // Fields are assigned, not deep-copied, so the copy shares the same ClaimsPrincipal
        // object. Because of that, the new instance compares equal to the source.
        User = other.User;
        Idp = other.Idp;
        AccessToken = other.AccessToken;
        RefreshToken = other.RefreshToken;
        IdentityToken = other.IdentityToken;
        AccessTokenExpiration = other.AccessTokenExpiration;
        Scope = other.Scope;
    }

    public ClaimsPrincipal User { get; init; } = new ClaimsPrincipal();

    public IdpSettings Idp { get; init; } = new IdpSettings();

    public string AccessToken { get; init; } = string.Empty;

    public string RefreshToken { get; init; } = string.Empty;

    public string IdentityToken { get; init; } = string.Empty;

    /// <summary>
    /// Unset, this is DateTimeOffset.MinValue, so a new Identity reads as expired.
    /// </summary>
    public DateTimeOffset AccessTokenExpiration { get; init; }

    /// <summary>
    /// DateTimeOffset compares instants, so using local Now rather than UtcNow gives the same
    /// answer.
    /// </summary>
    public bool AccessTokenExpired =>
        AccessTokenExpiration < DateTimeOffset.Now;

    public bool Authenticated => !string.IsNullOrWhiteSpace(IdentityToken); // Only true when the idp is configured to return an identity token

    public bool Authorized => !string.IsNullOrWhiteSpace(AccessToken);

    public string Scope { get; set; } = string.Empty;

    /// <summary>
    /// Splits on single spaces and drops empty entries: "openid  profile" gives ["openid",
    /// "profile"]; an empty Scope gives an empty list.
    /// </summary>
    public IEnumerable<string> Scopes =>
        Scope?.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();

    public override bool Equals(object? obj)
    {
        // User is compared with ==, which for ClaimsPrincipal is reference equality, so two
        // identities holding separate but identical principals are not equal.
        if (obj is Identity identity &&
            User == identity.User &&
            Idp.Equals(identity.Idp) &&
            AccessToken == identity.AccessToken &&
            RefreshToken == identity.RefreshToken &&
            IdentityToken == identity.IdentityToken &&
            AccessTokenExpiration.Equals(identity.AccessTokenExpiration) &&
            Scope == identity.Scope)
        {
            return true;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(User, Idp, AccessToken, RefreshToken, IdentityToken, AccessTokenExpiration, Scope);
    }
}
