/*
 * Backs an avatar menu: login state and a logout command, plus an editable name, profile picture
 * and flags that choose which submenus show.
 */
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAvatarMenuViewModel : IViewModelBase
{
    IAsyncRelayCommand LogoutCommand { get; }

    bool IsLoggedIn { get; }

    string Name { get; set; }

    bool ShowUserSettingsMenu { get; set; }

    bool ShowAppsAndIntegrationsMenu { get; set; }

    string ProfilePicture { get; set; }
}
