/*
 * A user record with names, email, roles, group external ids, a state that starts Active, and the
 * last activity time. Name picks a display name from whichever fields are filled in, and ToContact
 * copies the identity fields into a Contact.
 */
using Selrodex.UnifiedClient.Services.Models.Contacts;

namespace Selrodex.UnifiedClient.Services.Models;

public class UserMappingModel
{
    public string ExternalObjectId { get; set; } = string.Empty;

    public string Id { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string GivenName { get; set; } = string.Empty;

    public string Surname { get; set; } = string.Empty;

    /// <summary>
    /// Tries DisplayName first, then the given name and surname joined by a space and trimmed, then
    /// UserPrincipalName, then the Unknown resource string. For example, an empty DisplayName with
    /// GivenName "Ann" and Surname "" gives "Ann".
    /// </summary>
    public string Name => string.IsNullOrEmpty(DisplayName) ?
                          !string.IsNullOrEmpty(string.Join(' ', GivenName, Surname).Trim()) ?
                              string.Join(' ', GivenName, Surname).Trim() :
                              !string.IsNullOrEmpty(UserPrincipalName) ?
                                  UserPrincipalName :
                                  Resources.Strings.Unknown :
                          DisplayName;

    public string Email { get; set; } = string.Empty;

    public string? UserPrincipalName { get; set; }

    public UserType UserType { get; set; }

    public List<UserRole> Roles { get; set; } = new();

    public List<string> GroupExternalIds { get; set; } = new List<string>();

    public UserState State { get; set; } = UserState.Active;

    public DateTime? LastActivityTime { get; set; }

    /// <summary>
    /// UserPrincipalName falls back to Email and then to an empty string. Roles, state, group ids
    /// and activity time are not copied.
    /// </summary>
    public Contact ToContact()
    {
        return new Contact()
        {
            ExternalId = ExternalObjectId,
            DisplayName = DisplayName,
            GivenName = GivenName,
            SurName = Surname,
            UserId = Id,
            Email = Email ?? string.Empty,
            UserPrincipalName = UserPrincipalName ?? Email ?? string.Empty,
        };
    }
}
