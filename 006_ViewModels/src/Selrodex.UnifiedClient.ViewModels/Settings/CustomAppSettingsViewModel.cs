/*
 * Builds a read-only snapshot of the app's custom-settings status and selected service endpoint
 * values for display. The constructor runs once: it copies the provider's loaded flag and settings
 * name, then reads the settings service and appends one label/value pair per setting in a fixed
 * order. Nothing is re-read afterwards, so later changes to either source are not reflected.
 */
using System;
using System.Collections.Generic;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services;

namespace Selrodex.UnifiedClient.ViewModels.Settings;

internal class CustomAppSettingsViewModel : ICustomAppSettingsViewModel
{
    #region Properties

    /// <summary>
    /// Each pair is a display label and its value, in the order added by the constructor. The list
    /// is filled only in the constructor.
    /// </summary>
    public List<Tuple<string, string?>> ServiceSettings { get; } = [];
    /// <summary>
    /// Copied once from the provider at construction, so it does not track later loading.
    /// </summary>
    public bool CustomSettingsLoaded { get; }

    public string? CustomSettingsName { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// Both dependencies are read immediately and not stored, so the object keeps no link back to
    /// them.
    /// </summary>
    public CustomAppSettingsViewModel(ICustomAppSettingsProvider customAppSettingsProvider, ISettingsService settingsService)
    {
        CustomSettingsLoaded = customAppSettingsProvider.SettingsLoaded;
        CustomSettingsName = customAppSettingsProvider.SettingsName;

        // Labels are literal strings, not nameof expressions, so they do not follow property
        // renames. Values added without ?? keep whatever the service returns, which the nullable
        // item type lets be null.
        ServiceSettings.Add(new("AnalyticsServiceSettings.Environment", settingsService.AnalyticsServiceSettings.Environment));
        ServiceSettings.Add(new("AppConfigurationSettings.Url", settingsService.AppConfigurationSettings.Url));
        // A null authority is stored as an empty string, so the pair's value is "" rather than
        // null.
        ServiceSettings.Add(new("AuthServiceSettings.Oidc.Authority", settingsService.AuthServiceSettings.Oidc.Authority ?? string.Empty));
        ServiceSettings.Add(new("AuthTokenApiSettings.Url", settingsService.AuthTokenApiSettings.Url ?? string.Empty));
        ServiceSettings.Add(new("CaptionIngestSettings.CaptionIngestApiUrl", settingsService.CaptionIngestSettings.CaptionIngestApiUrl ?? string.Empty));
        ServiceSettings.Add(new("CaptionTranslationSettings.CaptionTranslationApiUrl",
                             settingsService.CaptionTranslationSettings.CaptionTranslationApiUrl ?? string.Empty));
        ServiceSettings.Add(new("ChatServiceSettings.ApiUrl", settingsService.ChatServiceSettings.ApiUrl));
        // This label is not the property path it reads from, which is
        // ComputerVisionServiceSettings.Url.
        ServiceSettings.Add(new("ComputerVisionEndpoint.Url", settingsService.ComputerVisionServiceSettings.Url ?? string.Empty));
        ServiceSettings.Add(new("FluidServiceSettings.Endpoint", settingsService.FluidServiceSettings.Endpoint ?? string.Empty));
        ServiceSettings.Add(new("FluidServiceSettings.TenantId", settingsService.FluidServiceSettings.TenantId ?? string.Empty));
        ServiceSettings.Add(new("FluidServiceSettings.TokenProviderEndpoint.Url", settingsService.FluidServiceSettings.TokenProviderEndpoint.Url ?? string.Empty));
        ServiceSettings.Add(new("FluidServiceSettings.CallContainerMapsEndpoint.Url", settingsService.FluidServiceSettings.CallContainerMapsEndpoint.Url ?? string.Empty));
        ServiceSettings.Add(new("IdaApiSettings.IdaApiUrl", settingsService.IdaApiSettings.IdaApiUrl));
        ServiceSettings.Add(new("IdentityServiceSettings.MicrosoftIdpSettings.Authority", settingsService.IdentityServiceSettings.MicrosoftIdpSettings.Authority));
        ServiceSettings.Add(new("KnowledgeCollectionServiceSettings.KnowledgeCaptureApiUrl", settingsService.KnowledgeCollectionServiceSettings.KnowledgeCaptureApiUrl));
        ServiceSettings.Add(new("OnsightApiServiceSettings.OnsightApiUrl", settingsService.OnsightApiServiceSettings.OnsightApiUrl));
        ServiceSettings.Add(new("PushNotificationSettings.RegistryUrl", settingsService.PushNotificationSettings.RegistryUrl));
        ServiceSettings.Add(new("UsersApiSettings.Url", settingsService.UsersApiSettings.Url));
        ServiceSettings.Add(new("AppsIntegrationSettings.OutlookAddInUrl", settingsService.AppsIntegrationSettings.OutlookAddInUrl));
        ServiceSettings.Add(new("WorkspaceSettings.Url", settingsService.WorkspaceSettings.Url));
        // This is the last entry, so it appears at the end of ServiceSettings.
        ServiceSettings.Add(new("CallRecordingSettings.CallRecordingApiUrl", settingsService.CallRecordingSettings.CallRecordingApiUrl));
    }

    #endregion
}
