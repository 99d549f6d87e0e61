/*
 * Takes a bearer token through SetBearerToken, then reads effective, organization and per-group
 * settings. Updates send key-value pairs or group setting patches and return RemoteAppSettings or
 * null, and a license key is fetched per tenant.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Utility.Models;

namespace Selrodex.UnifiedClient.Services;

public interface IAppConfigurationWebProvider
{
    void SetBearerToken(string bearerToken);

    Task<RemoteAppSettings?> GetMyEffectiveAppSettings();

    Task<RemoteAppSettings?> GetOrganizationSettings();

    Task<RemoteAppSettings?> UpdateAppSettings(List<SerializableKeyValuePair> updatedAppSettings);

    Task<RemoteAppSettings?> GetAppSettingsForGroupAsync(string groupId);

    Task<RemoteAppSettings?> UpdateAppSettingsForGroupAsync(string groupId, List<GroupSettingPatch> groupSettingPatches);

    Task<LicenseKey?> GetLicenseKey(string tenantId);
}
