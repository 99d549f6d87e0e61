/*
 * Presents organization-level app settings and the tenant's Microsoft permission set to an
 * administrator. A command loads organization and group settings and then tenant permissions.
 * Permissions also reload whenever the user logs in or the user's granted permissions change, and
 * the consent flag is cleared on logout. Settings copying comes from the base class; the overrides
 * here pair the current organization settings with a stored original so that a reset copies the
 * original back over the current values. IsBusy keeps the load and reset paths from overlapping.
 */
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Microsoft.Extensions.Logging;
using AutoMapper;
using Selrodex.UnifiedClient.Services.Services.Graph;
using System.Diagnostics.CodeAnalysis;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class OrgAppConfigurationViewModel : BaseAppConfigurationViewModel, IOrgAppConfigurationViewModel
{
    /// <summary>
    /// True when the tenant's configured scopes differ from the permissions the user has granted;
    /// it is only recomputed for tenant super administrators.
    /// </summary>
    [ObservableProperty]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Needs public setter for WhenAny support")]
    private bool _consentRequired = false;

    [ObservableProperty]
    [property: MemberNotNull(nameof(_microsoftPermissions))]
    [SuppressMessage("Style", "IDE0044:Add readonly modifier", Justification = "Needs public setter for WhenAny support")]
    private MicrosoftPermissionsDM _microsoftPermissions = new();

    private readonly ITenantService _tenantService;

    public OrgAppConfigurationViewModel(
        IAuthService authService,
        IAppConfigurationService appConfigurationService,
        IIdaDocumentSourceService idaDocumentSourceService,
        IUserManagementService userManagementService,
        ITenantService tenantService,
        IGraphDriveWebProvider graphDriveWebProvider,
        IMapper mapper,
        ILogger<OrgAppConfigurationViewModel> logger) : base(authService,
                                                             appConfigurationService,
                                                             idaDocumentSourceService,
                                                             userManagementService,
                                                             graphDriveWebProvider,
                                                             mapper,
                                                             logger)
    {
        _tenantService = tenantService;

        // On login the permissions are reloaded; on logout ConsentRequired is cleared so a stale
        // consent prompt does not remain.
        _authService.RegisterPropertyChangedCallback(s => s.IsLoggedIn, delegate
        {
            if (_authService.IsLoggedIn)
            {
                HandleUserMicrosoftPermissionsChanged();
            }
            else
            { 
                ConsentRequired = false;
            }
        });

        _appConfigurationService.RegisterPropertyChangedCallback(s => s.UserMicrosoftPermissions, HandleUserMicrosoftPermissionsChanged);
    }

    /// <summary>
    /// Returns (destination, source). With toOriginal true the current settings are copied into the
    /// original snapshot; with false, as ResetSettingsAsync passes, the original is copied back
    /// over the current settings. The category is not used, so every category gets the same pair.
    /// </summary>
    protected override (RemoteAppSettingsDM, RemoteAppSettingsDM) GetDstAndSrcAppSettings(SettingsCategoriesDM category, bool toOriginal)
        => (toOriginal ? _originalSettings : OrganizationSettings,
            toOriginal ? OrganizationSettings : _originalSettings);

    protected override HomePageCustomizationSettingsDM GetHomePageCustomizationSettings()
        => HomePageCustomizationSettings;

    protected override SelectedIdaDocumentSourcesDM GetSelectedIdaDocumentSources()
        => SelectedIdaDocumentSources;

    /// <summary>
    /// Copying is allowed only within the same category.
    /// </summary>
    protected override Task<bool> CanCopySettingAsync(SettingsCategoriesDM givenCategory, SettingsCategoriesDM targetCategory) => Task.FromResult(givenCategory == targetCategory);

    public async Task ResetSettingsAsync(SettingsCategoriesDM category)
    {
        if (IsBusy) return;

        IsBusy = true;

        try
        {
            // The Microsoft category is not reset from the snapshot; it is reloaded from the
            // tenant instead.
            if (category == SettingsCategoriesDM.Microsoft)
            {
                await LoadTenantPermissionsAsync();
            }
            else
            {
                await CopySettingsAsync(category, false);

                // Runs after the copy so the handler sees the reset values.
                HandleOrganizationSettingsChanged();
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    public async Task ConsentToPermissionsAsync()
    {
        // The edited permission selection is converted to scope strings before consent is
        // requested.
        await _appConfigurationService.ConsentToPermissionsAsync(MicrosoftPermissions.ToScopes());
    }

    [RelayCommand(CanExecute = nameof(CanGetOrganizationAndGroupSettings))]
    protected async Task GetOrganizationAndGroupSettingsAsync()
    {
        if (IsBusy) return;

        try
        {
            IsBusy = true;

            // An exception from either load is logged and not rethrown, and IsBusy is cleared in
            // every case.
            await _appConfigurationService.GetOrganizationAndGroupSettingsAsync();
            await LoadTenantPermissionsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Problem getting organization and group settings: {Message}", ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadTenantPermissionsAsync()
    {
        // When there is no user or the user is not a super administrator, nothing loads, and
        // MicrosoftPermissions and ConsentRequired keep their previous values.
        if (_authService.User?.IsTenantSuperAdministrator ?? false)
        {
            var tenant = await _tenantService.GetTenantAsync();

            // A missing tenant or a null scope list produces permissions built from an empty scope
            // list.
            var tenantPermissions = Services.Models.AppConfiguration.MicrosoftPermissions.FromScopes(tenant?.DefaultIdpIncrementalScopes ?? []);
            MicrosoftPermissions = _mapper.Map<MicrosoftPermissionsDM>(tenantPermissions);
            // Compares the unmapped tenant permissions with the user's granted permissions held by
            // the app configuration service.
            ConsentRequired = !tenantPermissions.Equals(_appConfigurationService.UserMicrosoftPermissions);
        }
    }

    /// <summary>
    /// Used as a property-changed callback, so it is async void; the try/catch keeps load failures
    /// from escaping the callback.
    /// </summary>
    private async void HandleUserMicrosoftPermissionsChanged()
    {
        try
        {
            await LoadTenantPermissionsAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Problem loading tenant permissions: {Message}", ex.Message);
        }
    }

    private bool CanGetOrganizationAndGroupSettings()
        => !IsBusy;
}
