/*
 * Exposes authentication and authorization as two separate flags, with async commands to start
 * authorization and to start revocation.
 */
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAuthenticationViewModel : IViewModelBase
{
    bool IsAuthenticated { get; }

    bool IsAuthorized { get; }

    IAsyncRelayCommand StartAuthorizationCommand { get; }

    IAsyncRelayCommand StartRevocationCommand { get; }
}
