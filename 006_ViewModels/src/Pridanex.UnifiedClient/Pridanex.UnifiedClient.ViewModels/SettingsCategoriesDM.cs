namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// Manages names that must match those in the server database table.
///
/// - auth.RoleSettingsCategories
/// </summary>
public enum SettingsCategoriesDM
{
    Unknown,
    NonConfigurable,
    Microsoft,
    Homepage,
    Permissions,
    Ida,
    Collections,
    Reports,
    Calls,
    GroupSettings,
    ApiIntegration,
    OrganizationSettings,
    CustomMessages,
    Licenses,
    Divisions,
    ContactLists,
    UserManagement
}
