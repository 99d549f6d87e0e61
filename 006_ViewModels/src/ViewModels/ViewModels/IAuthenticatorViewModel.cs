/*
 * Holds the authorization and revocation request strings and the async commands that complete each
 * flow. Completing authorization takes a string argument.
 */
using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IAuthenticatorViewModel : IViewModelBase
{
    string AuthorizationRequest { get; }

    string RevocationRequest { get; }

    IAsyncRelayCommand<string> CompleteAuthorizationCommand { get; }

    IAsyncRelayCommand CompleteRevocationCommand { get; }
}
