/*
 * Presents login state to the UI by mirroring the auth service's logged-in and first-login flags
 * one way and translating the service's state into a three-value Idle, LoggingIn or LoggingOut
 * state. The login and cancel commands forward to the service. Their availability is recomputed
 * whenever that state or the logged-in flag changes.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
	using System;
	using System.Reflection;
	using System.Threading.Tasks;
	using Selrodex.UnifiedClient.Resources;
	using Selrodex.UnifiedClient.Services;
	using Selrodex.UnifiedClient.Utility.Extensions;
	using Selrodex.UnifiedClient.Utility.Helpers;
	using Selrodex.UnifiedClient.ViewModels.Models;
	using CommunityToolkit.Mvvm.ComponentModel;
	using CommunityToolkit.Mvvm.Input;

	public partial class AuthViewModel : ViewModelBase, IAuthViewModel
	{
		private readonly IAuthService authService;
		private readonly IAppService appService;

		/// <summary>
		/// Changing this raises change notifications for CanLogIn and CanCancelLogin and re-queries
		/// both commands' CanExecute.
		/// </summary>
		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(CanLogIn), nameof(CanCancelLogin))]
		[NotifyCanExecuteChangedFor(nameof(LoginCommand), nameof(CancelLoginCommand))]
		private AuthServiceStateDM state;

		[ObservableProperty]
		[NotifyPropertyChangedFor(nameof(CanLogIn), nameof(CanCancelLogin))]
		[NotifyCanExecuteChangedFor(nameof(LoginCommand), nameof(CancelLoginCommand))]
		private bool isLoggedIn;

		[ObservableProperty]
		private bool firstLogin;

		[ObservableProperty]
		private string version = Helpers.RemoveVersionSuffix(Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);

		/// <summary>
		/// A non-empty "error" query parameter takes precedence over a connection-failed logout
		/// error; in every other case the result is an empty string.
		/// </summary>
		public string Error =>
			!string.IsNullOrEmpty(this.appService.Query?["error"])
				? Strings.LoginError
				: this.authService.LogoutError == AuthLogoutError.ConnectionFailed
					? Strings.ConnectionFailedError
					: string.Empty;
		
		public AuthViewModel(IAuthService authService, IAppService appService)
		{
			this.authService = authService;
			this.appService = appService;

			this.Bind(vm => vm.IsLoggedIn, authService, s => s.IsLoggedIn, BindingMode.OneWay);
			this.Bind(vm => vm.FirstLogin, authService, s => s.FirstLogin, BindingMode.OneWay);
			authService.RegisterPropertyChangedCallback(s => s.State, HandleAuthServiceStateChanged);
		}

		[RelayCommand(CanExecute = nameof(CanLogIn))]
		protected async Task LoginAsync()
		{
			await this.authService.LoginAsync();
		}

		/// <summary>
		/// IsRunning keeps the command disabled while its own call is still awaiting the service.
		/// </summary>
		private bool CanLogIn => !this.IsLoggedIn && this.State == AuthServiceStateDM.Idle && !this.LoginCommand.IsRunning;

		[RelayCommand(CanExecute = nameof(CanCancelLogin))]
		protected void CancelLogin()
		{
			this.authService.Cancel();
		}

		/// <summary>
		/// Logging out stays cancellable even when already logged in, while a login can only be
		/// cancelled before it completes.
		/// </summary>
		private bool CanCancelLogin => (!this.IsLoggedIn && this.State == AuthServiceStateDM.LoggingIn) || this.State == AuthServiceStateDM.LoggingOut;

		private void HandleAuthServiceStateChanged()
		{
			// Processing maps to LoggingIn, LoggingOut passes through, and every other service
			// state collapses to Idle.
			this.State = this.authService.State switch
			{
				AuthServiceState.Processing => AuthServiceStateDM.LoggingIn,
				AuthServiceState.LoggingOut => AuthServiceStateDM.LoggingOut,
				_ => AuthServiceStateDM.Idle
			};
		}
	}
}
