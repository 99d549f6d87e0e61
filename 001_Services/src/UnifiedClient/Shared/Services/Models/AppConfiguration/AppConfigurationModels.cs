/*
 * Enumerates the categories that application settings are grouped into, with Unknown first so it
 * is the default value.
 */
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.AppConfiguration;

public enum SettingsCategories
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
    ContactLists
}
