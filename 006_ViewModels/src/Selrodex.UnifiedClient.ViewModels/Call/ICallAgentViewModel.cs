using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallAgentViewModel
{
    string DisplayName { get; }

    string UserId { get; }

    RegistrationState RegistrationState { get; }

    /// <summary>
    /// This command allows to register the user
    /// </summary>
    IAsyncRelayCommand<RegisterCredentials> RegisterCommand { get; }

    /// <summary>
    /// This method allows to logout and unregister the user.
    /// </summary>
    IAsyncRelayCommand UnregisterCommand { get; }

    /// <summary>
    /// This command allows to start a call
    /// </summary>
    IAsyncRelayCommand<StartCallParameters> StartCallCommand { get; }
}
