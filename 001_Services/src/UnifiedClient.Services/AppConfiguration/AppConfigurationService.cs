/*
 * Keeps the signed-in user's remote app configuration in step with the server and the local
 * settings service: effective settings, organization settings, per-group settings, feature flags,
 * licenses and granted scopes. A login message drives setup in a fixed order: fetch effective
 * settings, bulk-load feature flags, announce that configuration is ready, read the active user
 * count, and only then accept pushed updates; logout undoes each step. Every write to the server
 * (organization settings, group settings, group order) is followed by refetching effective and
 * organization settings, which in turn reloads groups when the GroupSettings flag is on. Assigning
 * EffectiveSettings pushes the values into the settings service, and accepted pushed updates are
 * persisted so they can be reloaded at the next start. Feature flags are cached under one
 * semaphore and drive URLs in the memory cache under another.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Messages;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Models;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.WhiteLabelling;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.Services;

public partial class AppConfigurationService : ServiceBase<AppConfigurationNotificationCode>, IAppConfigurationService, IDisposable
{
    /// <summary>
    /// Lifetime of each cached drive-id to document-library URL entry written by
    /// CheckAndAddToKCDriveUrlCache.
    /// </summary>
    private const int DefaultExpiryMinutes = 30;

    private readonly IAppConfigurationWebProvider _appConfigurationWebProvider;
    private readonly IFeatureFlagProvider _featureProvider;
    private readonly ISettingsService _settingsService;
    private readonly IIdentityService _identityService;
    private readonly IStateManager _stateManager;
    private readonly IGraphGroupWebProvider _graphGroupWebProvider;
    private readonly IGroupsApiWebProvider _groupsApiWebProvider;
    private readonly IGraphDriveWebProvider _graphDriveWebProvider;
    private readonly IUserService _userService;
    private readonly IMemoryCache _memoryCache;
    private readonly ISettingsProvider _settingsProvider;
    private readonly ILogger _logger;
    private readonly IBrowser _browser;

    private bool disposedValue;
    /// <summary>
    /// True from the start of the login flag load until logout; while false, IsEnabledAsync answers
    /// false for every flag.
    /// </summary>
    private bool featureFlagsReady;
    /// <summary>
    /// Set only after the whole LoggedIn sequence finishes; UpdateLocalAppSettings ignores incoming
    /// settings until then.
    /// </summary>
    private bool initializationComplete;
    private string? applicationId;
    /// <summary>
    /// Filled by HandleIdentityChanged only when the application id is known and
    /// Application.Read.All is granted; needed for EntraAppLink.
    /// </summary>
    private string? applicationObjectId;
    /// <summary>
    /// Either "us" or "com", chosen from the Graph host at login; null while logged out, which
    /// suppresses both portal links.
    /// </summary>
    private string? graphUriAuthorityHostSuffix;

    /// <summary>
    /// State-manager scope under which the cacheable effective settings are stored and read back.
    /// </summary>
    private readonly string Context = "appConfiguration";
    /// <summary>
    /// Flag name to enabled state; written and cleared only while featureFlagsLock is held, except
    /// for the lock-free read at the top of IsEnabledAsync.
    /// </summary>
    private readonly Dictionary<string, bool> cachedFeatures = [];
    /// <summary>
    /// Serializes drive URL lookups so two callers asking for the same uncached drive id do not
    /// both query Graph.
    /// </summary>
    private readonly SemaphoreSlim driveUrlsCacheLock = new(1, 1);
    private readonly SemaphoreSlim featureFlagsLock = new(1, 1);

    [ObservableProperty]
    private RemoteAppSettings? effectiveSettings;

    [ObservableProperty]
    private MicrosoftPermissions? userMicrosoftPermissions;

    [ObservableProperty]
    private RemoteAppSettings? organizationSettings;

    [ObservableProperty]
    private ObservableCollection<Group> groups = [];

    [ObservableProperty]
    private int activeUserCount;

    #region Constructor

    public AppConfigurationService(
        IAppConfigurationWebProvider appConfigurationWebProvider,
        IFeatureFlagProvider featureProvider,
        ISettingsService settingsService,
        IIdentityService identityService,
        IStateManager stateManager,
        IBrowser browser,
        IGraphGroupWebProvider graphGroupWebProvider,
        IGroupsApiWebProvider groupsApiWebProvider,
        IGraphDriveWebProvider graphDriveWebProvider,
        IUserService userService,
        IMemoryCache memoryCache,
        ISettingsProvider settingsProvider,
        ILogger<AppConfigurationService> logger,
        IBaseServices baseServices)
        : base(baseServices)
    {
        _appConfigurationWebProvider = appConfigurationWebProvider;
        _featureProvider = featureProvider;
        _settingsService = settingsService;
        _identityService = identityService;
        _stateManager = stateManager;
        _graphGroupWebProvider = graphGroupWebProvider;
        _groupsApiWebProvider = groupsApiWebProvider;
        _graphDriveWebProvider = graphDriveWebProvider;
        _userService = userService;
        _memoryCache = memoryCache;
        _settingsProvider = settingsProvider;
        _browser = browser;
        _logger = logger;

        // Registered before the first login message can arrive, so the LoggedIn sequence is not
        // missed.
        RegisterEvents();

        // Starts loading persisted settings without waiting; callers can await Initialization
        // before relying on them.
        Initialization = InitializeAsync();

        // Recomputes the granted Microsoft scopes and the application object id whenever the
        // identity list changes.
        _identityService.RegisterPropertyChangedCallback(s => s.Identities,
            async () => await HandleIdentityChanged());

        // IsAppReadAllEnabled has no backing field, so bindings are told to re-read it whenever
        // identities change.
        _identityService.RegisterPropertyChangedCallback("Identities",
            () => OnPropertyChanged(nameof(IsAppReadAllEnabled)));
    }

    #endregion

    #region Properties

    public bool IsAppReadAllEnabled => _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Application.Read.All" });

    public string? EntraAppLink
    {
        get
        {
            // Null unless login has set the application id and host suffix and
            // HandleIdentityChanged has resolved the object id.
            return !string.IsNullOrEmpty(applicationId) &&
                   !string.IsNullOrEmpty(applicationObjectId) &&
                   !string.IsNullOrEmpty(graphUriAuthorityHostSuffix) ?
                $"https://portal.azure.{graphUriAuthorityHostSuffix}/#view/Microsoft_AAD_IAM/ManagedAppMenuBlade/~/Users/objectId/{applicationObjectId}/appId/{applicationId}"
                : null;
        }
    }

    public string? GetExternalGroupLink(string groupId)
    {
        // Only groups already loaded into Groups can be linked; the portal link uses the group's
        // external id, not the local Id.
        var group = Groups.FirstOrDefault(g => g.Id == groupId);

        return group != null && !string.IsNullOrEmpty(graphUriAuthorityHostSuffix) ?
            $"https://portal.azure.{graphUriAuthorityHostSuffix}/#view/Microsoft_AAD_IAM/GroupDetailsMenuBlade/~/Overview/groupId/{group.ExternalGroupId}/menuId"
            : null;
    }

    #endregion

    #region Methods

    /// <summary>
    /// True only when the license key exists, its entry is a License&lt;bool&gt;, the optional flag
    /// is on, and the license value is true; for example, a present license with Value true but a
    /// disabled flag gives false, and a missing license skips the flag check.
    /// </summary>
    public async Task<bool> HasLicenseAsync(string license, string? featureFlag = null)
        => (EffectiveSettings?.Licenses?.EffectiveValue?.Licenses.ContainsKey(license) ?? false)
            && EffectiveSettings?.Licenses?.EffectiveValue?.Licenses[license] is License<bool> boolLicense
            && (featureFlag == null || await IsEnabledAsync(featureFlag))
            && boolLicense.Value;

    /// <summary>
    /// Handles checking whether a feature flag is enabled/disabled.
    /// </summary>
    public async Task<bool> IsEnabledAsync(string feature)
    {
        // A cached flag is answered at once: checks queued on the lock would keep each other waiting.
        if (featureFlagsReady && cachedFeatures.TryGetValue(feature, out var cached)) return cached;
        // Slow path: the flag is uncached or flags are not ready, so the state is read and filled
        // under the lock.
        await featureFlagsLock.WaitAsync();

        try
        {
            // Checked again under the lock because logout may have cleared the cache while this
            // call was waiting.
            if (!featureFlagsReady)
                return false;

            if (cachedFeatures.TryGetValue(feature, out var value))
                return value;

            // Flags missing from the login bulk load are asked for one at a time and then cached
            // until logout.
            var result = await _featureProvider.IsEnabledAsync(feature);

            cachedFeatures[feature] = result;

            return result;
        }
        finally
        {
            featureFlagsLock.Release();
        }
    }

    public async Task<bool> UpdateRemoteAppSettings(RemoteAppSettings updatedAppSettings)
    {
        if (OrganizationSettings is not null)
        {
            // Only keys whose values differ from the loaded organization settings are sent; with
            // no differences nothing is sent and the result is false.
            var delta = OrganizationSettings.Delta(updatedAppSettings);
            if (delta is not null && delta.Any())
            {
                // Send Organization (remote) settings
                if (await _appConfigurationWebProvider.UpdateAppSettings(delta
                    .Select(d => new SerializableKeyValuePair()
                    {
                        Key = d.Key,
                        Value = d.Value
                    }).ToList()) is not null)
                {
                    // Update local app config
                    await UpdateSettingsAfterChanges();

                    // A non-null reply from the provider counts as success; false also covers
                    // organization settings not yet loaded.
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Upon receiving an updated configuration from SignalR, update (or revert) local app settings w/ the change
    /// </summary>
    /// <param name="updatedSettings"></param>
    public async void UpdateLocalAppSettings(RemoteAppSettings? updatedSettings)
    {
        // Updates that arrive before the login sequence finishes, or that carry null, are dropped.
        if (initializationComplete && updatedSettings is not null)
        {
            // With EffectiveSettings still null the delta is null, so nothing is applied.
            var delta = EffectiveSettings?.Delta(updatedSettings);

            if (delta is not null && delta.Any())
            {
                // Assigning here runs OnEffectiveSettingsChanged, which writes the new values into
                // the settings service before listeners get the Update message carrying only the
                // changed keys.
                EffectiveSettings = updatedSettings;
                MessengerService.Send(new AppConfigurationMessage(AppConfigurationMessageType.Update, delta));

                // Persists the change so InitializeAsync can restore it at the next start.
                await UpdateSettingsCacheAsync();
            }
        }
    }

    public async Task ConsentToPermissionsAsync(IEnumerable<string> scopes)
    {
        if (!string.IsNullOrEmpty(_settingsService.AuthServiceSettings.Oidc.Authority))
        {
            // The authority's path is replaced by the consent path, and the scopes are joined with
            // single spaces into one scope parameter followed by the brand.
            UriBuilder uri = new(_settingsService.AuthServiceSettings.Oidc.Authority)
            {
                Path = "permissions/consent",
                Query = "scope=" + string.Join(' ', scopes) + "&brand=" + WhiteLabelling.WhiteLabelling.Brand,
            };

            await _browser.OpenAsync(uri.ToString());
        }
        else
        {
            _logger.LogError("ConsentToPermissionsAsync: Auth server is not correctly configured");
        }
    }

    public async Task<bool> IsSettingVisibleAsync(string key)
    {
        // A setting is hidden only when its key carries a feature flag that is off, which includes
        // every flagged setting before flags are loaded after login.
        var featureFlag = RemoteAppSettings.GetCustomSettingAttributes(key).FeatureFlag;

        return string.IsNullOrEmpty(featureFlag) || await IsEnabledAsync(featureFlag);
    }

    public bool IsSettingGroupConfigurable(string key)
    {
        return RemoteAppSettings.GetCustomSettingAttributes(key).IsGroupConfigurable;
    }

    /// <summary>
    /// Get a group's specific settings.
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public async Task<RemoteAppSettings> GetGroupSettingsAsync(string groupId)
    {
        var result = await _appConfigurationWebProvider.GetAppSettingsForGroupAsync(groupId);

        // A missing reply becomes an empty settings object, so GetGroupsAsync always has
        // GroupSettings to read.
        return result ?? new RemoteAppSettings();
    }

    /// <summary>
    /// Get group information.
    /// </summary>
    /// <param name="externalId"></param>
    /// <returns></returns>
    public async Task<Group?> GetGroupByExternalIdAsync(string externalId)
    {
        return await _groupsApiWebProvider.GetGroupByExternalIdAsync(externalId);
    }

    /// <summary>
    /// Get groups from Entra that we have permissions to.
    /// </summary>
    /// <returns></returns>
    public async Task<List<EntraGroup>?> ImportGroupsFromEntraAsync()
    {
        // Null, rather than an empty list, means the app id is unknown or Application.Read.All has
        // not been granted.
        if (!string.IsNullOrEmpty(applicationId) && IsAppReadAllEnabled)
        {
            return await _graphGroupWebProvider.GetGroupsForApplicationAsync(applicationId);
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Create (map) Groups from Entra.
    /// </summary>
    /// <param name="entraGroups"></param>
    /// <returns></returns>
    public async Task CreateGroupsAsync(List<EntraGroup>? entraGroups)
    {
        if (entraGroups != null)
        {
            // Groups are created one request at a time in list order; a null list just reloads the
            // groups.
            foreach (var entraGroup in entraGroups)
            {
                await _groupsApiWebProvider.CreateGroupAsync(entraGroup);
            }
        }
        await GetGroupsAsync();
    }

    /// <summary>
    /// Update objectIds of visible groups in a group which the user can see it from their group list.
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="visibleGroupIds"></param>
    /// <returns></returns>
    public async Task UpdateGroupVisibilityAsync(string groupId, List<string> visibleGroupIds)
    {
        // The group is fetched fresh from the API rather than taken from Groups, so only
        // VisibleGroupIds changes in what is sent back.
        var updatedGroup = await _groupsApiWebProvider.GetGroupByIdAsync(groupId);
        if (updatedGroup != null)
        {
            updatedGroup.VisibleGroupIds = visibleGroupIds;
            await _groupsApiWebProvider.UpdateGroupAsync(updatedGroup);
        }
        // Groups are reloaded even when the group was not found.
        await GetGroupsAsync();
    }

    /// <summary>
    /// Update a Group's Display Name (from the Entra group name).
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="newName"></param>
    /// <returns></returns>
    public async Task UpdateGroupNameAsync(string groupId, string newName)
    {
        // As in UpdateGroupVisibilityAsync, the server copy is changed in one field and sent back
        // whole.
        var updatedGroup = await _groupsApiWebProvider.GetGroupByIdAsync(groupId);
        if (updatedGroup != null)
        {
            updatedGroup.DisplayName = newName;
            await _groupsApiWebProvider.UpdateGroupAsync(updatedGroup);
        }
        await GetGroupsAsync();
    }

    /// <summary>
    /// Delete a Group.
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public async Task DeleteGroupAsync(string groupId)
    {
        await _groupsApiWebProvider.DeleteGroupAsync(groupId);
        await GetGroupsAsync();
    }

    /// <summary>
    /// Update the order of Groups in the GroupsList
    /// </summary>
    /// <param name="reorderedGroups"></param>
    /// <returns></returns>
    public async Task<bool> UpdateGroupsListOrderAsync(List<Group> reorderedGroups)
    {
        var result = false;
        try
        {
            // The server receives external group ids in the new display order; a false reply
            // leaves result false without refreshing.
            if (await _groupsApiWebProvider.UpdateGroupsListOrderAsync(reorderedGroups.Select(g => g.ExternalGroupId).ToArray()))
            {
                // The refresh ends in GetOrganizationAndGroupSettingsAsync, which rebuilds Groups
                // in the server's new order when the GroupSettings flag is on.
                await UpdateSettingsAfterChanges();
                result = true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "UpdateGroupsListOrderAsync: Failed to update groups list: {Message}", ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Call API to get Organization and Group settings.
    /// </summary>
    /// <returns></returns>
    public async Task GetOrganizationAndGroupSettingsAsync()
    {
        var mOrganizationSettings = await _appConfigurationWebProvider.GetOrganizationSettings();
        if (mOrganizationSettings is null)
        {
            // Clears any previously loaded organization settings so stale values are not shown
            // after a failed fetch.
            OrganizationSettings = mOrganizationSettings;
            NotificationHelper.RaiseError(AppConfigurationNotificationCode.RemoteOrganizationSettingsRetrievalFailed);
            _logger.LogError("Failed to retrieve organization settings.");
        }
        else
        {
            // The drive URL is cached before OrganizationSettings is assigned, so listeners
            // reacting to the change can already look it up through GetKCDriveUrlFromDriveId.
            await CheckAndAddToKCDriveUrlCache(mOrganizationSettings.KnowledgeCaptureDriveId?.EffectiveValue);
            OrganizationSettings = mOrganizationSettings;

            // Groups and their settings are only loaded when the GroupSettings flag is on.
            if (await IsEnabledAsync("GroupSettings"))
            {
                await GetGroupsAsync();
            }
        }
    }

    /// <summary>
    /// Update settings for a group.
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="updatedGroupSettings"></param>
    /// <returns></returns>
    public async Task<bool> UpdateAppSettingsForGroupAsync(string groupId, List<BaseAppSetting> updatedGroupSettings)
    {
        var result = false;
        try
        {
            var existingGroup = Groups.FirstOrDefault(g => g.Id == groupId);
            // Only groups already in Groups can be updated, since their current settings are
            // needed to build the patch.
            if (existingGroup is null || updatedGroupSettings is null)
                return false;

            // Settings are matched by key: for example, existing {A=1, B=2} and updated {A=3, C=4}
            // give toAdd C, toReset A (same key, different value) and toRemove B.
            var toAdd = updatedGroupSettings.Where(g1 => !existingGroup.GroupSettings.Exists(g2 => g2?.Key == g1?.Key)).ToList();
            var toRemove = existingGroup.GroupSettings.Where(g1 => !updatedGroupSettings.Exists(g2 => g2?.Key == g1?.Key)).ToList();
            var toReset = updatedGroupSettings.Where(g1 => existingGroup.GroupSettings.Find(g2 => g2?.Key == g1?.Key && g2?.Value != g1?.Value) != null).ToList();

            // New keys and changed keys are both sent with the "add" operation; removed keys are
            // sent with "remove" and keep their old value. Null entries are skipped.
            List<GroupSettingPatch> patchOp = [];
            foreach (var toAdd1 in toAdd)
            {
                if (toAdd1 != null)
                {
                    patchOp.Add(new GroupSettingPatch()
                    {
                        Op = "add",
                        Key = toAdd1.Key,
                        Value = toAdd1.Value
                    });
                }
            }
            foreach (var toReset1 in toReset)
            {
                if (toReset1 != null)
                {
                    patchOp.Add(new GroupSettingPatch()
                    {
                        Op = "add",
                        Key = toReset1.Key,
                        Value = toReset1.Value
                    });
                }
            }
            foreach (var toRemove1 in toRemove)
            {
                if (toRemove1 != null)
                {
                    patchOp.Add(new GroupSettingPatch()
                    {
                        Op = "remove",
                        Key = toRemove1.Key,
                        Value = toRemove1.Value
                    });
                }
            }

            await _appConfigurationWebProvider.UpdateAppSettingsForGroupAsync(groupId, patchOp);
            // Refreshes effective, organization and group settings so Groups reflects the patch.
            await UpdateSettingsAfterChanges();

            result = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "UpdateAppSettingsForGroupAsync: Failed to update settings for group: {Message}", ex.Message);
        }

        return result;
    }

    /// <summary>
    /// Generates a Deep Link to the Entra Document Library associated to a Drive Id.
    /// </summary>
    /// <param name="driveId"></param>
    /// <returns></returns>
    public string? GetKCDriveUrlFromDriveId(string? driveId)
    {
        // Reads the cache only and never queries Graph; a missing id, or an entry not yet cached
        // or already expired, gives an empty string rather than null.
        return
            !string.IsNullOrEmpty(driveId) ?
            _memoryCache.Get<string>(driveId) ?? string.Empty
            : string.Empty;
    }

    /// <summary>
    /// Returns whether a given category has at least one FF enabled group configurable setting.
    /// </summary>
    /// <param name="category"></param>
    /// <returns></returns>
    public async Task<bool> CategoryHasAtLeastOneEnabledGroupConfigurableSettingAsync(SettingsCategories category)
    {
        // Scans in order and stops at the first setting with no flag or an enabled flag; for
        // example, [flag off, no flag, ...] stops at the second entry and returns true.
        var categorySettings = RemoteAppSettings.GetGroupConfigurableSettingAttributesForCategory(category);
        if (categorySettings.Count > 0)
        {
            var returnValue = false;
            var i = 0;
            while (i < categorySettings.Count && !returnValue)
            {
                var setting = categorySettings[i];
                returnValue = string.IsNullOrEmpty(setting.FeatureFlag) || await IsEnabledAsync(setting.FeatureFlag);
                i++;
            }

            return returnValue;
        }

        // A category with no group-configurable settings never counts as configurable.
        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Restores settings persisted by UpdateSettingsCacheAsync, so the settings service has the
    /// last known remote values before login completes.
    /// </summary>
    private async Task InitializeAsync()
    {
        // Load User's effective settings from cache
        if (await _stateManager.ContainsKeyAsync(nameof(RemoteAppSettings), Context))
        {
            // Assigning EffectiveSettings runs OnEffectiveSettingsChanged, which pushes these
            // cached values into the settings service.
            if (await _stateManager.GetItemAsync<RemoteAppSettings>(nameof(RemoteAppSettings), null, Context) is { } settings)
            {
                EffectiveSettings = settings;
            }
        }
    }

    private void RegisterEvents()
    {
        MessengerService.Register<LoginMessage>(this, HandleLoginMessage);
    }

    /// <summary>
    /// The LoginMessage handler is unregistered only on an explicit Dispose; the finalizer path
    /// only marks the object disposed, and repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                MessengerService.Unregister<LoginMessage>(this);
            }

            disposedValue = true;
        }
    }

    ~AppConfigurationService()
    {
        Dispose(disposing: false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    private async void HandleLoginMessage(object r, LoginMessage loginMessage)
    {
        // Message types other than LoggedIn and LoggedOut are ignored.
        switch (loginMessage.Type)
        {
            case LoginMessageType.LoggedIn:
                applicationId = loginMessage.User?.ExternalLogin?.ApplicationId;
                var graphUrl = new Uri(_settingsProvider.SearchServiceSettings.GraphUrl);
                // Graph hosts ending in ".us" select the "us" portal suffix; every other host
                // selects "com".
                graphUriAuthorityHostSuffix = graphUrl.Host.EndsWith(".us") ? "us" : "com";

                // Effective settings and feature flags must be loaded before Configured is sent,
                // so listeners that react to it can read both.
                await InitializeAppSettings();
                await InitializeFeatureFlags();
                MessengerService.Send(new AppConfigurationMessage(AppConfigurationMessageType.Configured));
                await RefreshActiveUserCount();
                // Set last, so pushed updates through UpdateLocalAppSettings are only accepted
                // once setup is done.
                initializationComplete = true;
                break;
            case LoginMessageType.LoggedOut:
                applicationId = null;
                applicationObjectId = null;
                graphUriAuthorityHostSuffix = null;
                // Resets the settings service to defaults; EffectiveSettings itself keeps its
                // value.
                ClearAppSettings();
                // After this every IsEnabledAsync call returns false until the next login reloads
                // the flags.
                await ClearFeatureFlagCacheAsync();
                MessengerService.Send(new AppConfigurationMessage(AppConfigurationMessageType.Reset));
                ActiveUserCount = 0;
                initializationComplete = false;
                break;
        }
    }

    private async Task InitializeAppSettings()
    {
        EffectiveSettings = await _appConfigurationWebProvider.GetMyEffectiveAppSettings();

        // On null, OnEffectiveSettingsChanged does nothing, so the settings service keeps whatever
        // it held before, such as values restored at start.
        if (EffectiveSettings is null)
        {
            NotificationHelper.RaiseError(AppConfigurationNotificationCode.RemoteAppSettingsRetrievalFailed);
            _logger.LogError("Failed to retrieve remote application settings.");
        }
    }

    private async Task UpdateSettingsAfterChanges()
    {
        // The refetched settings go through UpdateLocalAppSettings, so they are applied only after
        // login completes and only if something differs.
        UpdateLocalAppSettings(await _appConfigurationWebProvider.GetMyEffectiveAppSettings());
        await GetOrganizationAndGroupSettingsAsync();
    }

    private async Task GetGroupsAsync()
    {
        var mGroups = await _groupsApiWebProvider.GetGroupsAsync();
        // When the API returns no groups, Groups still becomes a new empty collection below.
        if (mGroups.Any())
        {
            foreach (var mGroup in mGroups)
            {
                // Visible group ids are resolved to display names against the same fetched list;
                // ids absent from it are dropped.
                mGroup.VisibleGroupNames = mGroups.Where(g => mGroup.VisibleGroupIds.Contains(g.Id)).Select(g => g.DisplayName).ToList();
                // Each group's settings are fetched one request at a time, and any drive id they
                // hold has its URL cached.
                mGroup.GroupSettings = await GetGroupSettingsAsync(mGroup.Id);
                await CheckAndAddToKCDriveUrlCache(mGroup.GroupSettings.KnowledgeCaptureDriveId?.EffectiveValue);
            }
        }

        // A new collection replaces the old one, so change notification fires for Groups as a
        // whole.
        Groups = new ObservableCollection<Group>(mGroups);
    }

    /// <summary>
    /// This ensures a drive Id is only added once
    /// When someone is opening the KC tab before a user's drive is cached, this could lead to duplicate adds
    /// </summary>
    private async Task CheckAndAddToKCDriveUrlCache(string? driveId)
    {
        if (string.IsNullOrEmpty(driveId))
        {
            return;
        }

        await driveUrlsCacheLock.WaitAsync();

        try
        {
            // Checked again under the lock so a URL cached by a caller that held the lock first is
            // not fetched again.
            if (string.IsNullOrEmpty(_memoryCache.Get<string>(driveId)))
            {
                var webUrl = await _graphDriveWebProvider.GetDocumentLibraryUrlByDriveIdAsync(driveId);
                // Whatever the provider returns is stored, including null or empty, which the
                // check above treats as missing, so the next call fetches again.
                _memoryCache.Set(driveId, webUrl, TimeSpan.FromMinutes(DefaultExpiryMinutes));
            }
        }
        finally
        {
            driveUrlsCacheLock.Release();
        }
    }

    private void ClearAppSettings()
    {
        _settingsService.RevertSettingsToDefault();
    }

    private async Task InitializeFeatureFlags()
    {
        await featureFlagsLock.WaitAsync();

        try
        {
            // Set while still holding the lock, so IsEnabledAsync callers queued behind it see the
            // bulk-loaded values once the lock is released.
            featureFlagsReady = true;

            var allFlags = await _featureProvider.GetAllFeatureFlagsAsync();

            foreach (var flag in allFlags)
            {
                // Later values for a key overwrite earlier ones; flags absent from this list are
                // fetched one by one on first use.
                cachedFeatures[flag.Key] = flag.Value;
            }
        }
        finally
        {
            featureFlagsLock.Release();
        }
    }

    private async Task ClearFeatureFlagCacheAsync()
    {
        await featureFlagsLock.WaitAsync();

        try
        {
            featureFlagsReady = false;
            cachedFeatures.Clear();
        }
        finally
        {
            featureFlagsLock.Release();
        }
    }

    private async Task UpdateSettingsCacheAsync()
    {
        // Only the cacheable subset is stored; when EffectiveSettings is null, null is stored
        // under the key.
        var cachableSettings = EffectiveSettings?.GetCachableSettings();
        await _stateManager.SetItemAsync(nameof(RemoteAppSettings), cachableSettings, Context);
    }

    private async Task HandleIdentityChanged()
    {
        // Each Microsoft scope is checked separately, so the permissions object lists exactly
        // which scopes are currently granted.
        MicrosoftPermissions permissions = new()
        {
            FilesReadWriteAll = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Files.ReadWrite.All" }),
            FilesReadAll = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Files.Read.All" }),
            SitesSelected = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Sites.Selected" }),
            MailRead = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Mail.Read" }),
            UserReadAll = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "User.Read.All" }),
            CalendarsRead = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Calendars.Read" }),
            ApplicationReadAll = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "Application.Read.All" }),
            GroupMemberReadAll = _identityService.IsAuthorizedForScopes(IdentityType.Microsoft, new[] { "GroupMember.Read.All" })
        };

        UserMicrosoftPermissions = permissions;

        // Without the application id or the scope, the previous object id is kept as it was.
        if (!string.IsNullOrEmpty(applicationId) && IsAppReadAllEnabled)
        {
            applicationObjectId = await _graphGroupWebProvider.GetApplicationObjectIdAsync(applicationId);
        }
    }

    public async Task RefreshActiveUserCount()
    {
        var result = await _userService.GetActiveUserCount();
        ActiveUserCount = result;
    }

    public async Task<LicenseKey?> GetLicenseKey(string tenantId)
    {
        return await _appConfigurationWebProvider.GetLicenseKey(tenantId);
    }

    partial void OnEffectiveSettingsChanged(RemoteAppSettings? value)
    {
        // Fills settings missing from the server with defaults before pushing all values into the
        // settings service; a null value leaves the service unchanged.
        if (EffectiveSettings != null)
        {
            EffectiveSettings.SetNotFoundSettingsToDefault();
            _settingsService.OverwriteSettings(EffectiveSettings);
        }
    }

    partial void OnOrganizationSettingsChanged(RemoteAppSettings? value)
    {
        // Defaults are filled in here too, but organization settings are not pushed into the
        // settings service.
        OrganizationSettings?.SetNotFoundSettingsToDefault();
    }
    #endregion
}
