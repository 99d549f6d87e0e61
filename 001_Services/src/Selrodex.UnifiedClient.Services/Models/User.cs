using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;

namespace Selrodex.UnifiedClient.Services.Models;

/// <summary>
/// Object representing the permissions a user has in Unified
/// </summary>
public class User
{
    private const char EffectiveIdSeperator = '_';//used to separate groupIds from effectiveIds

    /// <summary>
    /// Session ID - B2B 
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// User Id - B2B 
    /// </summary>
    public string? UserId { get; set; }

    /// <summary>
    /// Gets the name to display for the user. Display Name is not available in PingFederate
    /// </summary>
    public string Name =>
        string.IsNullOrEmpty(DisplayName) ?
            !string.IsNullOrWhiteSpace(string.Join(' ', GivenName, FamilyName).Trim()) ?
                string.Join(' ', GivenName, FamilyName).Trim() :
                !string.IsNullOrWhiteSpace(Email) ?
                    Email :
                    Resources.Strings.Unknown
            : DisplayName;

    /// <summary>
    /// Display name is the user's name to display on the front end
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Given Name
    /// </summary>
    public string? GivenName { get; set; }

    /// <summary>
    /// Family Name
    /// </summary>
    public string? FamilyName { get; set; }

    /// <summary>
    /// The Id for the tenant the user is associated with. 
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// The id within the tenant denoting the team that the user is a part of; null if the user is not part of the team (does not exist within that particular tenant)
    /// </summary>
    public string? TeamId => TenantId?.Split(EffectiveIdSeperator)?.Length > 1 ? TenantId.Split(EffectiveIdSeperator)[1] : null;

    /// <summary>
    /// Name of the tenant (Used for organization)
    /// </summary>
    public string? TenantName { get; set; }

    /// <summary>
    /// Identifier of the tenant
    /// </summary>
    public string? TenantIdentifier { get; set; }

    /// <summary>
    /// List of TeamEffectiveExternalIds that the user belongs to
    /// </summary>
    public List<string> TeamExternalIds { get; set; } = new List<string>();

    /// <summary>
    /// List of the external AD groups the user belongs to
    /// </summary>
    public List<string> Groups { get; set; } = new List<string>();

    /// <summary>
    /// List of external groups visible to this group (used to hook a normal team up with a pro team that uses the team's login to view content)
    /// </summary>
    public List<string> VisibleGroups { get; set; } = new List<string>();

    /// <summary>
    /// for back end services login
    /// </summary>
    public ExternalLogin? ExternalLogin { get; set; }

    /// <summary>
    /// User's profile picture; used for earlier version of Lync
    /// </summary>
    public string? ProfilePicture { get; set; }

    /// <summary>
    /// Email address of this user
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Guest users do not count against the user limit, and are only allowed to call users (as opposed to groups), and are only allowed to participate in video and audio calls. All other permissions are false
    /// </summary>
    public bool IsGuest { get; set; }

    /// <summary>
    /// Is the user a tenant administrator, can view all site configurations
    /// </summary>
    public bool IsTenantAdministrator { get; set; }

    /// <summary>
    /// Is the user a super administrator? Can alter the tenant and view configurations of all groups
    /// </summary>
    public bool IsTenantSuperAdministrator { get; set; }

    /// <summary>
    /// Is the user a curator - can see meetings with either selected over all, back-up over all
    /// </summary>
    public bool IsCurator { get; set; }
}
