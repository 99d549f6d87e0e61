/*
 * Holds one contact as an observable model: each private field marked ObservableProperty gets a
 * generated public property that raises change notifications, and Clone copies all twelve of those
 * values into a new instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public partial class ContactDM : ObservableObject
{
    [ObservableProperty] private string userPrincipalName = string.Empty;
    [ObservableProperty] private string userId = string.Empty;
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private string acsId = string.Empty;
    [ObservableProperty] private string externalId = string.Empty;
    [ObservableProperty] private bool isSelected;
    [ObservableProperty] private bool isFavorite;
    [ObservableProperty] private string profilePicture = string.Empty;
    [ObservableProperty] private string displayName = string.Empty;
    [ObservableProperty] private string givenName = string.Empty;
    [ObservableProperty] private string surName = string.Empty;
    [ObservableProperty] private string email = string.Empty;

    /// <summary>
    /// Copies through the generated properties, so a field added above must also be added here, or
    /// the clone keeps its default of an empty string or false.
    /// </summary>
    public ContactDM Clone() => new()
    {
        UserPrincipalName = UserPrincipalName,
        UserId = UserId,
        Name = Name,
        AcsId = AcsId,
        ExternalId = ExternalId,
        IsSelected = IsSelected,
        IsFavorite = IsFavorite,
        ProfilePicture = ProfilePicture,
        DisplayName = DisplayName,
        GivenName = GivenName,
        SurName = SurName,
        Email = Email
    };

}
