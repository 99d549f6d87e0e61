/*
 * Tracks whether the identity of one IdentityType is authenticated and authorized, re-reading both
 * flags from IIdentityService whenever its Identities change. Two commands start authorization or
 * revocation for that type, and their availability follows the flags. The two subclasses each fix
 * the type, to Flow and to Microsoft.
 */
namespace Selrodex.UnifiedClient.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

public partial class AuthenticationViewModel : ViewModelBase, IAuthenticationViewModel
{
	private readonly IIdentityService _identityService;
	[ObservableProperty] private bool _isAuthenticated;
	[ObservableProperty] private bool _isAuthorized;
	private readonly IdentityType _type;

	public AuthenticationViewModel(IdentityType type, IIdentityService identityService)
	{
		_type = type;
		_identityService = identityService;

		// The direct call below seeds the flags from the current state, while the callback covers
		// later changes to Identities.
		_identityService.RegisterPropertyChangedCallback(s => s.Identities, UpdateIdentityState);
		UpdateIdentityState();
	}

	private void UpdateIdentityState()
	{
		IsAuthenticated = _identityService.IsAuthenticated(_type);
		IsAuthorized = _identityService.IsAuthorized(_type);
		// Toolkit relay commands don't re-check CanExecute by themselves, so both are told after
		// the flags change.
		StartAuthorizationCommand.NotifyCanExecuteChanged();
		StartRevocationCommand.NotifyCanExecuteChanged();
	}

	[RelayCommand(CanExecute = nameof(CanStartAuthorization))]
	private async Task StartAuthorizationAsync()
	{
		await _identityService.StartAuthorizationAsync(_type);
	}

	[RelayCommand(CanExecute = nameof(CanStartRevocation))]
	private async Task StartRevocationAsync()
	{
		await _identityService.StartRevocationAsync(_type);
	}

	/// <summary>
	/// The two conditions are exact complements, so one command is enabled and the other disabled;
	/// e.g. authenticated but not authorized enables only revocation.
	/// </summary>
	private bool CanStartAuthorization => !IsAuthenticated && !IsAuthorized;
	private bool CanStartRevocation => IsAuthenticated || IsAuthorized;
}

public partial class FlowAuthenticationViewModel : AuthenticationViewModel, IFlowAuthenticationViewModel
{
	/// <summary>
	/// Fixes the identity type to Flow, so this view model reports and acts on that identity only.
	/// </summary>
	public FlowAuthenticationViewModel(IIdentityService identityService) : base(IdentityType.Flow, identityService)
	{
	}
}
public partial class MicrosoftAuthenticationViewModel : AuthenticationViewModel, IMicrosoftAuthenticationViewModel
{
	public MicrosoftAuthenticationViewModel(IIdentityService identityService) : base(IdentityType.Microsoft, identityService)
	{
	}
}
