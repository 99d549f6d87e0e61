/*
 * Declares an organization-level configuration view model whose notifications are typed by
 * AppConfigurationNotificationCodeDM. It adds a consent flag, Microsoft permission data, a consent
 * method, a per-category settings reset and an async command for organization and group settings.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public partial interface IOrgAppConfigurationViewModel : IViewModelBase<AppConfigurationNotificationCodeDM>, IBaseAppConfigurationViewModel
{
    bool ConsentRequired { get; }
    Task ResetSettingsAsync(SettingsCategoriesDM category);

    MicrosoftPermissionsDM MicrosoftPermissions { get; }
    Task ConsentToPermissionsAsync();
    IAsyncRelayCommand GetOrganizationAndGroupSettingsCommand { get; }
}
