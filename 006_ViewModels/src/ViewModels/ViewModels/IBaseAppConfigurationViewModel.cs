/*
 * Shared contract for app configuration screens: read-only organization, document source, home
 * page and custom message settings, plus admin status, active user count and an app read-all flag.
 * UpdateSettingsAsync saves one SettingsCategoriesDM and reports the outcome as a bool.
 * Notifications use AppConfigurationNotificationCodeDM.
 */
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IBaseAppConfigurationViewModel : IViewModelBase<AppConfigurationNotificationCodeDM>
{
    #region Public Properties

    RemoteAppSettingsDM OrganizationSettings {  get; }

    /// <summary>
    /// This is a mutable List behind a getter-only property, so callers can still add or remove
    /// sources in place.
    /// </summary>
    List<IBaseIdaDocumentSourceDM> IdaDocumentSourceSettings { get; }

    HomePageCustomizationSettingsDM HomePageCustomizationSettings { get; }

    CustomMessagesSettingsDM CustomMessagesSettings { get; }

    SelectedIdaDocumentSourcesDM SelectedIdaDocumentSources { get; }

    public bool IsAppReadAllEnabled { get; }

    public bool IsSuperAdmin { get; }

    public int ActiveUserCount { get; }

    #endregion

    Task<bool> UpdateSettingsAsync(SettingsCategoriesDM category);
 
    /// <summary>
    /// Visibility is decided per setting key, and the check is awaitable.
    /// </summary>
    Task<bool> IsSettingVisibleAsync(string key);
 
    void ChangeSettingAppliedToGroupSettings(string key, SettingsCategoriesDM category, bool applied);
}
