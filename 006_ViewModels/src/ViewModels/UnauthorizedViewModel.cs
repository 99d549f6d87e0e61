/*
 * Offers a logout command on the unauthorized screen, enabled only for guest users while the auth
 * service is ready and no logout is running.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class UnauthorizedViewModel : ViewModelBase, IUnauthorizedViewModel
{
    private readonly IAuthService _authService;

    public UnauthorizedViewModel(IAuthService authService)
    {
        _authService = authService;
        IsGuest = _authService.User?.IsGuest ?? false;
    }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LogoutCommand))]
    private bool isGuest;

    [RelayCommand(CanExecute = nameof(CanLogout))]
    public async Task LogoutAsync()
    {
        await _authService.LogoutAsync();
    }

    /// <summary>
    /// Reads the guest flag from the auth service rather than IsGuest, so a change to IsGuest only
    /// triggers this check again.
    /// </summary>
    private bool CanLogout() => (_authService.User?.IsGuest ?? false) &&
                                       _authService.State == AuthServiceState.Ready &&
                                       !LogoutCommand.IsRunning;
}
