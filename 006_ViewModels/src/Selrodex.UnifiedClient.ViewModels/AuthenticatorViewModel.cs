/*
 * Shows the authentication service's pending authorization and revocation request strings through
 * one-way bindings, and sends the view's completion back to the service through two commands.
 */
namespace Selrodex.UnifiedClient.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

public partial class AuthenticatorViewModel : ViewModelBase, IAuthenticatorViewModel
{
	private readonly IAuthenticationService _authService;
	/// <summary>
	/// Starts empty rather than null until the binding supplies the service's value.
	/// </summary>
	[ObservableProperty] private string _authorizationRequest = string.Empty;
	[ObservableProperty] private string _revocationRequest = string.Empty;

	public AuthenticatorViewModel(IAuthenticationService authService)
	{
		this._authService = authService;

		this.Bind(vm => vm.AuthorizationRequest, authService, s => s.AuthorizationRequest, BindingMode.OneWay);
		this.Bind(vm => vm.RevocationRequest, authService, s => s.RevocationRequest, BindingMode.OneWay);
	}

	/// <summary>
	/// The generated command takes the response string as its parameter and hands it to the service
	/// unchanged.
	/// </summary>
	[RelayCommand]
	private async Task CompleteAuthorizationAsync(string response)
	{
		await _authService.CompleteIdentityAuthorizationAsync(response);
	}

	[RelayCommand]
	private async Task CompleteRevocationAsync()
	{
		await _authService.CompleteIdentityRevocationAsync();
	}
}
