/*
 * Manages a login message that the user must accept. When configuration finishes for a logged-in
 * user, the text comes from the effective custom-message settings and the acceptance flag from
 * user settings under a single key. Logging out clears the message and removes that stored flag,
 * so the next login starts unaccepted.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.ViewModels
{
	public partial class CustomMessageViewModel : ViewModelBase, ICustomMessageViewModel
	{
        [ObservableProperty]
        private string? loginMessage;

        [ObservableProperty]
        private bool loginMessageAccepted;
        
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly IAuthService _authService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMessengerService _messengerService;
        private const string ACCEPTED_LOGIN_MESSAGE_KEY = @"AcceptedLoginMessage";

        public CustomMessageViewModel(IAppConfigurationService appConfigurationService, IAuthService authService, IUserSettingsService userSettingsService, IMessengerService messengerService)
		{
			_appConfigurationService = appConfigurationService;
			_authService       = authService;
			_userSettingsService = userSettingsService;
			_messengerService     = messengerService;

			_messengerService.Register<AppConfigurationMessage>(this, HandleAppConfigurationServiceMessage);
			_authService.RegisterPropertyChangedCallback(authService => authService.State, HandleAuthServiceStateChange);
		}

		private async void HandleAppConfigurationServiceMessage(object o, AppConfigurationMessage message)
		{
			// A message of any other type, or one that arrives before login, leaves both
			// properties unchanged.
			if (_authService.IsLoggedIn && message.Type == AppConfigurationMessageType.Configured)
			{
				var customMessagesSettingsJson = _appConfigurationService.EffectiveSettings?.CustomMessagesSettingsJson?.EffectiveValue;
				var customMessageSettings = CustomMessagesSettingsDM.FromJson(customMessagesSettingsJson);

				// A missing stored value reads as false, meaning not yet accepted.
				LoginMessageAccepted = await _userSettingsService.GetAsync<bool>(ACCEPTED_LOGIN_MESSAGE_KEY, false);
				LoginMessage = customMessageSettings.LoginMessage;

				// When the settings say not to show the message, it is marked accepted both here
				// and in storage, though the text is still assigned above.
				if (!customMessageSettings.ShowLoginMessage)
				{
					LoginMessageAccepted = true;
					await _userSettingsService.SetAsync(ACCEPTED_LOGIN_MESSAGE_KEY, true);
				}
			}
		}
		
		private async void HandleAuthServiceStateChange()
		{
			if (_authService.State == AuthServiceState.LoggingOut)
			{
				LoginMessage = null;
				// Removing the key rather than storing false makes the next read fall back to its
				// default of false.
				await _userSettingsService.RemoveAsync(ACCEPTED_LOGIN_MESSAGE_KEY);
			}
		}

		[RelayCommand]
		async Task LogoutAsync()
		{
			// The message is cleared before the service call is awaited; if the service then
			// reports LoggingOut, the state callback also drops the stored flag.
			LoginMessage = null;
			await _authService.LogoutAsync();
		}

		[RelayCommand]
		async Task AcceptAsync()
		{
			LoginMessageAccepted = true;
			await _userSettingsService.SetAsync(ACCEPTED_LOGIN_MESSAGE_KEY, LoginMessageAccepted);
		}
	}
}
