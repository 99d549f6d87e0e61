/*
 * Settings notification codes raised by IAppConfigurationService for retrieval failures and
 * missing settings.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AppConfigurationNotificationCode
{
    RemoteAppSettingsRetrievalFailed,
    RemoteOrganizationSettingsRetrievalFailed,
    OrganizationRemoteAppSettingsNotFound,
}
