/*
 * Shows the session, user, tenant and app environment for display, and keeps them in step with the
 * auth and environment services. The constructor registers change callbacks on both services and
 * then calls both handlers once. That first call fills the properties with current values without
 * waiting for a change notification. AllowEnvironmentSwitching is copied once from settings, and
 * AppVersion reads the assembly's informational version each time it is accessed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Helpers;
using System.Reflection;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class AboutViewModel : ViewModelBase, IAboutViewModel
    {
        private readonly IAuthService _authService;
        private readonly IAppEnvironmentService _appEnvironmentService;

        [ObservableProperty]
        private string sessionId = string.Empty;

        [ObservableProperty]
        private string appEnvironment = string.Empty;

        [ObservableProperty]
        private string userEmail = string.Empty;

        [ObservableProperty]
        private string tenantName = string.Empty;

        public AboutViewModel(IAuthService authService,
                              IAppEnvironmentService appEnvironmentService, 
                              ISettingsProvider settingsProvider)
        {
            _authService = authService;
            _appEnvironmentService = appEnvironmentService;
            // Callbacks are registered before the direct handler calls below, so a change raised
            // after construction still reaches these properties.
            _authService.RegisterPropertyChangedCallback(s => s.User, HandleUserChanged);
            _appEnvironmentService.RegisterPropertyChangedCallback(s => s.AppEnvironment, HandleAppEnvironmentChanged);

            AllowEnvironmentSwitching = settingsProvider.AllowEnvironmentSwitching; 
            HandleUserChanged();
            HandleAppEnvironmentChanged();
        }

        /// <summary>
        /// If the assembly has no informational version attribute, reading this property throws
        /// NullReferenceException instead of returning an empty string.
        /// </summary>
        public string AppVersion => (Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? throw new NullReferenceException()).RemoveVersionSuffix();

        private void HandleUserChanged()
        {
            // With no user, every property falls back to an empty string, never null.
            SessionId = _authService?.User?.SessionId ?? string.Empty;
            UserEmail = _authService?.User?.Email ?? string.Empty;
            // Tenant administrators also see the tenant id in brackets: name "North" and id "7"
            // give "North [7]". Other users see only the name.
            TenantName = _authService?.User?.IsTenantAdministrator == true
                       ? $"{_authService?.User?.TenantName ?? string.Empty} [{_authService?.User?.TenantId ?? string.Empty}]"
                       : _authService?.User?.TenantName ?? string.Empty;
        }

        public bool AllowEnvironmentSwitching { get; init; }

        private void HandleAppEnvironmentChanged()
        {
            // An environment value that matches no case leaves AppEnvironment at its previous
            // value, which is empty at first.
            switch (_appEnvironmentService.AppEnvironment)
            {
                case Utility.AppEnvironment.AppEnvironmentHelper.AppEnvironment.Development:
                    AppEnvironment = Strings.Development;
                    break;
                case Utility.AppEnvironment.AppEnvironmentHelper.AppEnvironment.Test:
                    AppEnvironment = Strings.Test;
                    break;
                case Utility.AppEnvironment.AppEnvironmentHelper.AppEnvironment.ProductionPublic:
                    AppEnvironment = Strings.ProductionPublic;
                    break;
                case Utility.AppEnvironment.AppEnvironmentHelper.AppEnvironment.ProductionGov:
                    AppEnvironment = Strings.ProductionGov;
                    break;
            }
        }
    }
}
