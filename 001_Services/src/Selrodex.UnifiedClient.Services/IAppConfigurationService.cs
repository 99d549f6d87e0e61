/*
 * Settings and group administration contract that raises AppConfigurationNotificationCode
 * notifications and property changes. It exposes effective and organization RemoteAppSettings, the
 * user's Microsoft permissions, an observable Groups collection and an active user count. Async
 * calls cover license and feature checks, remote and per-group settings updates, and group import,
 * creation, renaming, visibility, ordering and deletion.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.Services;

public interface IAppConfigurationService : IServiceBase<AppConfigurationNotificationCode>, INotifyPropertyChanged
{
    RemoteAppSettings? EffectiveSettings { get; }

    RemoteAppSettings? OrganizationSettings { get; }

    MicrosoftPermissions? UserMicrosoftPermissions { get; }

    ObservableCollection<Group> Groups { get; }

    int ActiveUserCount { get; }

    bool IsAppReadAllEnabled { get; }

    string? EntraAppLink { get; }

    string? GetExternalGroupLink(string groupId);

    Task<bool> HasLicenseAsync(string license, string? featureFlag = null);

    Task<bool> IsEnabledAsync(string feature);

    Task<bool> UpdateRemoteAppSettings(RemoteAppSettings updatedAppSettings);

    /// <summary>
    /// Synchronous and accepts null, unlike the remote update, which is awaited and returns a bool.
    /// </summary>
    void UpdateLocalAppSettings(RemoteAppSettings? updatedSettings);

    Task ConsentToPermissionsAsync(IEnumerable<string> scopes);

    Task<bool> IsSettingVisibleAsync(string key);

    bool IsSettingGroupConfigurable(string key);

    Task<Group?> GetGroupByExternalIdAsync(string externalId);

    /// <summary>
    /// Returns a list or null, which CreateGroupsAsync accepts as is, null included.
    /// </summary>
    Task<List<EntraGroup>?> ImportGroupsFromEntraAsync();

    Task CreateGroupsAsync(List<EntraGroup>? entraGroups);

    Task UpdateGroupVisibilityAsync(string groupId, List<string> visibleGroupIds);

    Task UpdateGroupNameAsync(string groupId, string newName);

    Task DeleteGroupAsync(string groupId);

    Task<bool> UpdateGroupsListOrderAsync(List<Group> reorderedGroups);

    Task GetOrganizationAndGroupSettingsAsync();

    Task<bool> UpdateAppSettingsForGroupAsync(string groupId, List<BaseAppSetting> updatedGroupSettings);

    string? GetKCDriveUrlFromDriveId(string? driveId);

    Task<bool> CategoryHasAtLeastOneEnabledGroupConfigurableSettingAsync(SettingsCategories category);

    Task RefreshActiveUserCount();

    Task<LicenseKey?> GetLicenseKey(string tenantId);
}
