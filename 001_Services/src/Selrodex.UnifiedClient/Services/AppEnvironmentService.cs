/*
 * Tracks which deployment environment the client targets, stores that choice in unsecured local
 * storage, and exposes it as an observable property. On construction it subscribes to
 * configuration messages. Once configuration arrives and switching is allowed, it restores the
 * stored environment or infers one from the Oidc authority. An explicit switch rewrites the stored
 * value, ends any session, points settings at the new environment, reconfigures the auth provider
 * and starts a fresh login.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Utility.AppEnvironment;

using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services;

public partial class AppEnvironmentService : ServiceBase, IAppEnvironmentService
{
    private readonly IAuthService _authService;
    private readonly IAuthProvider _authProvider;
    private readonly IUnsecureLocalStorageProvider _unsecureLocalStorageProvider;
    private readonly ISettingsService _settingsService;

    [ObservableProperty]
    private AppEnvironmentHelper.AppEnvironment appEnvironment;

    public AppEnvironmentService(IAuthService authService, IAuthProvider authProvider, IUnsecureLocalStorageProvider unsecureLocalStorageProvider, ISettingsService settingsService, IBaseServices baseServices) : base(baseServices)
    {
        _authService = authService;
        _authProvider = authProvider;
        _unsecureLocalStorageProvider = unsecureLocalStorageProvider;
        _settingsService = settingsService;

        MessengerService.Register<AppConfigurationMessage>(this, HandleAppConfigurationMessage);
    }

    public async Task UpdateAppEnvironmentAsync(AppEnvironmentHelper.AppEnvironment appEnvironment)
    {
        UpdateAppEnvironment(appEnvironment);

        // Logout runs before the settings and auth provider change, so the existing session is
        // ended under the configuration it was created with.
        if (_authService.IsLoggedIn)
        {
            await _authService.LogoutAsync();
        }

        _settingsService.UpdateAppEnvironmentAsync(appEnvironment);
        // The Oidc settings are read after the settings service has been pointed at the new
        // environment, so the provider is configured for that environment before the login below.
        _authProvider.ConfigureAuthProvider(_settingsService.AuthServiceSettings.Oidc);

        await _authService.LoginAsync();
    }

    private void HandleAppConfigurationMessage(object o, AppConfigurationMessage message)
    {
        if (message.Type == AppConfigurationMessageType.Configured &&
            !string.IsNullOrEmpty(_settingsService.AuthServiceSettings.Oidc.Authority) &&
            _settingsService.AllowEnvironmentSwitching)
        {
            var appEnvironment = AppEnvironmentHelper.ParseToAppEnvironment(_unsecureLocalStorageProvider.Get<string>("AppEnvironment", string.Empty));
            // Falls back to exact string matching on the authority. Any value not listed maps to
            // Prod, even one that differs only by a trailing slash. Because the result is written
            // back below, later messages find a stored value.
            if (appEnvironment == AppEnvironmentHelper.AppEnvironment.Unknown)
            {
                appEnvironment = _settingsService.AuthServiceSettings.Oidc.Authority switch
                {
                    "https://dev-login.remotehub.example/" => AppEnvironmentHelper.AppEnvironment.Dev,
                    "https://demo-login.remotehub.example" => AppEnvironmentHelper.AppEnvironment.Demo,
                    "https://login.remotehub-gov.example" => AppEnvironmentHelper.AppEnvironment.Gov,
                    _ => AppEnvironmentHelper.AppEnvironment.Prod
                };
            }

            UpdateAppEnvironment(appEnvironment);
        }
    }

    private void UpdateAppEnvironment(AppEnvironmentHelper.AppEnvironment appEnvironment)
    {
        // Stores the enum name under the same key the message handler reads, then sets the
        // generated property, which raises change notifications.
        _unsecureLocalStorageProvider.Set("AppEnvironment", appEnvironment.ToString());
        AppEnvironment = appEnvironment;
    }
}
