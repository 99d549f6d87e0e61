using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAppViewModel
{
    /// <summary>
    /// Indicates whether the app connected to the internet successfully after the app finished booting.
    /// If this is false, the app will not allow the user to login.
    /// </summary>
    bool ConnectedToInternetAfterAppBoot { get; }

    /// <summary>
    /// Command to configure the navigation state of the app.
    /// </summary>
    IRelayCommand<string> ConfigureNavigationStateCommand { get; }
}
