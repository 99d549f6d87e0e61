using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAuthViewModel : IViewModelBase
{
    /// <summary>
    /// Value indicating the current state of the view model.
    /// </summary>
    AuthServiceStateDM State { get; }

    bool IsLoggedIn { get; }

    bool FirstLogin { get; }

    string Error { get; }

    string Version { get; }

    IAsyncRelayCommand LoginCommand { get; }

    IRelayCommand CancelLoginCommand { get; }
}
