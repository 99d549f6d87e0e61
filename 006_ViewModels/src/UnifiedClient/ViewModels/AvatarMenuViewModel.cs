/*
 * Feeds the avatar menu. The user's name and picture follow the auth service's User property and
 * the logged-in flag is mirrored one way. The two menu-visibility flags are recomputed from
 * feature switches each time an app-configuration message arrives, and logout forwards to the auth
 * service.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Services.Messages;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class AvatarMenuViewModel : ViewModelBase, IAvatarMenuViewModel
	{
		/// <summary>
		/// Changes re-query LogoutCommand's CanExecute, although CanLogout itself reads the service
		/// rather than this field.
		/// </summary>
		[ObservableProperty]
		[NotifyCanExecuteChangedFor(nameof(LogoutCommand))]
        private bool isLoggedIn;
        
        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private string profilePicture;

        [ObservableProperty]
        private bool showUserSettingsMenu;

        [ObservableProperty]
        private bool showAppsAndIntegrationsMenu;

		private readonly IAuthService _authService;
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IMessengerService _messengerService;

        public AvatarMenuViewModel(IAuthService authService, IAppConfigurationService appConfigurationService, IMessengerService messengerService)
        {
            _authService = authService;
            _appConfigurationService = appConfigurationService;
            _messengerService = messengerService;
            this.Bind(vm => vm.IsLoggedIn, _authService, s => s.IsLoggedIn, BindingMode.OneWay);
            _authService.RegisterPropertyChangedCallback(nameof(IAuthService.User), OnUserChanged);
            // Called once here so the name and picture are filled before any User change; Name
            // falls back to an empty string without a user, while ProfilePicture can stay null.
            OnUserChanged();
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            _messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigMessage);
        }

        private void OnUserChanged()
		{
			Name = _authService?.User?.Name ?? string.Empty;
			ProfilePicture = _authService?.User?.ProfilePicture;
		}

		[RelayCommand(CanExecute = nameof(CanLogout))]
		public async Task LogoutAsync()
		{
			await _authService.LogoutAsync();
		}

        /// <summary>
        /// Runs for every configuration message regardless of its type. Because &amp;&amp; binds
        /// tighter than ||, the settings menu shows when WebPushNotifications is enabled in a
        /// browser or AppTheme is enabled anywhere; outside a browser the WebPushNotifications
        /// lookup is skipped.
        /// </summary>
        private async void HandleAppConfigMessage(object o, AppConfigurationMessage appConfigMessage)
        {
            ShowUserSettingsMenu = OperatingSystem.IsBrowser() && await _appConfigurationService.IsEnabledAsync("WebPushNotifications") ||
                                   await _appConfigurationService.IsEnabledAsync("AppTheme");

            ShowAppsAndIntegrationsMenu = await _appConfigurationService.IsEnabledAsync("AppsAndIntegrations");
        }
		
		private bool CanLogout()
		{
			// Logout needs a logged-in user, an idle service and no logout already running.
			return _authService.IsLoggedIn && _authService.State == AuthServiceState.Idle && !LogoutCommand.IsRunning;
		}
	}
}
