/*
 * A directory contact with ids, names, email, picture, favorite and selection flags, and group
 * memberships.
 */
namespace Selrodex.UnifiedClient.Services.Models.Contacts;

public class Contact
{
    public string UserPrincipalName { get; set; } = string.Empty;

    public string UserId { get; set; } = string.Empty;

    public string AcsId { get; set; } = string.Empty;

    public string ExternalId { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string GivenName { get; set; } = string.Empty;

    public string SurName { get; set; } = string.Empty;

    public string Email { get; set; } = string.Empty;

    public string ProfilePicture { get; set; } = string.Empty;

    public bool IsFavorite { get; set; }

    public bool IsSelected { get; set; }

    public List<string> MemberOf { get; set; } = new();

    /// <summary>
    /// Falls back in this order: DisplayName, then the given name and surname joined and trimmed,
    /// then UserPrincipalName, then Email. With only SurName "Lee", " Lee" trims to "Lee". With
    /// both names empty, " " is whitespace and is skipped.
    /// </summary>
    public string Name => !string.IsNullOrWhiteSpace(DisplayName) ? DisplayName
        : !string.IsNullOrWhiteSpace($"{GivenName} {SurName}") ? $"{GivenName} {SurName}".Trim()
        : !string.IsNullOrWhiteSpace(UserPrincipalName) ? UserPrincipalName : Email;
}
