/*
 * Loads the app's per-service settings from the `UnifiedClient` section of the injected
 * configuration and exposes them as observable properties that raise change notifications when
 * reassigned. The constructor stores its two dependencies and then calls ApplySettings, so every
 * property is populated before the instance is used. OverwriteSettings lets remote values replace
 * a few of the loaded values in place, and RevertSettingsToDefault reloads two of those sections
 * from configuration. UpdateAppEnvironmentAsync adds an embedded JSON file for the chosen
 * environment as a new configuration source and rebinds everything through ApplySettings.
 */
namespace Selrodex.UnifiedClient.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.Settings;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Settings;
using Selrodex.UnifiedClient.Services.Models.Settings.Identity;
using Selrodex.UnifiedClient.Utility.AppEnvironment;
using Microsoft.Extensions.Configuration;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;
using static Selrodex.UnifiedClient.Utility.AppEnvironment.AppEnvironmentHelper;

/// <summary>
/// Service that allows retrieval and updating of app settings.
/// </summary>
/// <seealso cref="CommunityToolkit.Mvvm.ComponentModel.ObservableObject" />
/// <seealso cref="Selrodex.UnifiedClient.Services.ISettingsService" />
public partial class SettingsService : ObservableObject, ISettingsService
{
    /// <summary>
    /// Kept for the lifetime of the service because ApplySettings and RevertSettingsToDefault read
    /// it again after construction.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly IAuthRoutesProvider _authRoutesProvider;

    /// <summary>
    /// Has no initializer, so it is null until the constructor's ApplySettings call sets it to the
    /// configured value or an empty string.
    /// </summary>
    [ObservableProperty]
    private string regexDocLinkUrl;

    /// <summary>
    /// Not read by ApplySettings; only OverwriteSettings changes it, so it stays false until remote
    /// settings arrive.
    /// </summary>
    [ObservableProperty]
    private bool allowEnvironmentSwitching;

    /// <summary>
    /// These initial instances are replaced by the constructor's ApplySettings call.
    /// </summary>
    [ObservableProperty]
    private WorkspaceSettings workspaceSettings = new();
    [ObservableProperty]
    private LoggingSettings loggingSettings = new();
    [ObservableProperty]
    private AIWebServiceSettings computerVisionServiceSettings = new();
    [ObservableProperty]
    private AnalyticsServiceSettings analyticsServiceSettings = new();
    [ObservableProperty]
    private SearchServiceSettings searchServiceSettings = new();
    [ObservableProperty]
    private ChatServiceSettings chatServiceSettings = new();
    [ObservableProperty]
    private FlowServiceSettings flowServiceSettings = new();
    [ObservableProperty]
    private AuthServiceSettings authServiceSettings = new();
    [ObservableProperty]
    private UsageAnalyticsServiceSettings usageAnalyticsServiceSettings = new();
    [ObservableProperty]
    private IdentityServiceSettings identityServiceSettings = new();
    [ObservableProperty]
    private FluidServiceSettings fluidServiceSettings = new();
    [ObservableProperty]
    private KnowledgeCollectionServiceSettings knowledgeCollectionServiceSettings = new();
    [ObservableProperty]
    private IdaApiSettings idaApiSettings = new();
    [ObservableProperty]
    private ContactsServiceSettings contactsServiceSettings = new();
    [ObservableProperty]
    private OnsightApiServiceSettings onsightApiServiceSettings = new();
    [ObservableProperty]
    private AppConfigurationSettings appConfigurationSettings = new();
    [ObservableProperty]
    private UsersApiSettings usersApiSettings = new();
    [ObservableProperty]
    private AppsIntegrationSettings appsIntegrationSettings = new();

    /// <summary>
    /// Not bound from configuration: OverwriteSettings sets it from remote settings, and
    /// RevertSettingsToDefault clears it.
    /// </summary>
    [ObservableProperty]
    private string homepageCustomizationJson = string.Empty;

    [ObservableProperty]
    private CaptionIngestSettings captionIngestSettings = new();

    [ObservableProperty]
    private CaptionTranslationSettings captionTranslationSettings = new();

    [ObservableProperty]
    private PushNotificationSettings pushNotificationSettings = new();

    [ObservableProperty]
    private AuthTokenApiSettings authTokenApiSettings = new();

    [ObservableProperty]
    private CustomClosedCaptionsSettings customClosedCaptionsSettings = new();

    [ObservableProperty]
    private CallRecordingSettings callRecordingSettings = new();

    [ObservableProperty]
    private ExternalApplicationSettings externalApplicationSettings = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsService"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public SettingsService(IConfiguration configuration, IAuthRoutesProvider authRoutesProvider)
    {
        // Both fields must be assigned before ApplySettings runs, because it reads both of them.
        this._configuration = configuration;
        this._authRoutesProvider = authRoutesProvider;

        this.ApplySettings();
    }

    public void ApplySettings()
    {
        // Get<T> returns null when the section is absent, so a fresh default object is used
        // instead and the property is never left null; each assignment may raise PropertyChanged.
        this.AnalyticsServiceSettings = this._configuration.GetSection("UnifiedClient:AnalyticsServiceSettings").Get<AnalyticsServiceSettings>() ?? new AnalyticsServiceSettings();
        this.SearchServiceSettings = this._configuration.GetSection("UnifiedClient:SearchServiceSettings").Get<SearchServiceSettings>() ?? new SearchServiceSettings();
        this.ChatServiceSettings = this._configuration.GetSection("UnifiedClient:ChatServiceSettings").Get<ChatServiceSettings>() ?? new ChatServiceSettings();
        this.FlowServiceSettings = this._configuration.GetSection("UnifiedClient:FlowServiceSettings").Get<FlowServiceSettings>() ?? new FlowServiceSettings();
        this.UsageAnalyticsServiceSettings = this._configuration.GetSection("UnifiedClient:UsageAnalyticsServiceSettings").Get<UsageAnalyticsServiceSettings>() ?? new UsageAnalyticsServiceSettings();
        this.AuthServiceSettings = this._configuration.GetSection("UnifiedClient:AuthServiceSettings").Get<AuthServiceSettings>() ?? new AuthServiceSettings();
        this.IdentityServiceSettings = this._configuration.GetSection("UnifiedClient:IdentityServiceSettings").Get<IdentityServiceSettings>() ?? new IdentityServiceSettings();
        this.FluidServiceSettings = this._configuration.GetSection("UnifiedClient:FluidServiceSettings").Get<FluidServiceSettings>() ?? new FluidServiceSettings();
        // The configuration key here is ComputerVisionEndpoint, not a name that matches the
        // property.
        this.ComputerVisionServiceSettings = this._configuration.GetSection("UnifiedClient:ComputerVisionEndpoint").Get<AIWebServiceSettings>() ?? new AIWebServiceSettings();
        this.WorkspaceSettings = this._configuration.GetSection("UnifiedClient:WorkspaceSettings").Get<WorkspaceSettings>() ?? new WorkspaceSettings();
        this.KnowledgeCollectionServiceSettings = this._configuration.GetSection("UnifiedClient:KnowledgeCollectionServiceSettings").Get<KnowledgeCollectionServiceSettings>() ?? new KnowledgeCollectionServiceSettings();
        this.IdaApiSettings = this._configuration.GetSection("UnifiedClient:IdaApiSettings").Get<IdaApiSettings>() ?? new IdaApiSettings();
        this.RegexDocLinkUrl = this._configuration.GetSection("UnifiedClient:RegexDocLinkUrl").Get<string>() ?? string.Empty;
        // This section is read from UnifiedClient:Logging.
        this.LoggingSettings = this._configuration.GetSection("UnifiedClient:Logging").Get<LoggingSettings>() ?? new LoggingSettings();
        this.ContactsServiceSettings = this._configuration.GetSection("UnifiedClient:ContactsServiceSettings").Get<ContactsServiceSettings>() ?? new ContactsServiceSettings();
        this.OnsightApiServiceSettings = this._configuration.GetSection("UnifiedClient:OnsightApiServiceSettings").Get<OnsightApiServiceSettings>() ?? new OnsightApiServiceSettings();
        this.AppConfigurationSettings = this._configuration.GetSection("UnifiedClient:AppConfigurationSettings").Get<AppConfigurationSettings>() ?? new AppConfigurationSettings();
        this.UsersApiSettings = this._configuration.GetSection("UnifiedClient:UsersApiSettings").Get<UsersApiSettings>() ?? new UsersApiSettings();
        this.AppsIntegrationSettings = this._configuration.GetSection("UnifiedClient:AppsIntegrationSettings").Get<AppsIntegrationSettings>() ?? new AppsIntegrationSettings();
        this.CaptionIngestSettings = this._configuration.GetSection("UnifiedClient:CaptionIngestSettings").Get<CaptionIngestSettings>() ?? new CaptionIngestSettings();
        this.CaptionTranslationSettings = this._configuration.GetSection("UnifiedClient:CaptionTranslationSettings").Get<CaptionTranslationSettings>() ?? new CaptionTranslationSettings();
        this.PushNotificationSettings = this._configuration.GetSection("UnifiedClient:PushNotificationSettings").Get<PushNotificationSettings>() ?? new PushNotificationSettings();
        this.AuthTokenApiSettings = this._configuration.GetSection("UnifiedClient:AuthTokenApiSettings").Get<AuthTokenApiSettings>() ?? new AuthTokenApiSettings();
        this.CustomClosedCaptionsSettings = this._configuration.GetSection("UnifiedClient:CustomClosedCaptionsSettings").Get<CustomClosedCaptionsSettings>() ?? new CustomClosedCaptionsSettings();
        this.CallRecordingSettings = this._configuration.GetSection("UnifiedClient:CallRecordingSettings").Get<CallRecordingSettings>() ?? new CallRecordingSettings();
        this.ExternalApplicationSettings = this._configuration.GetSection("UnifiedClient:ExternalApplicationSettings").Get<ExternalApplicationSettings>() ?? new ExternalApplicationSettings();

        // The redirect URIs come from the auth routes provider and overwrite any values bound from
        // configuration; this must follow the IdentityServiceSettings assignment above or it would
        // target the replaced object.
        this.IdentityServiceSettings.MicrosoftIdpSettings.RedirectUri = this._authRoutesProvider.RedirectUri;
        this.IdentityServiceSettings.MicrosoftIdpSettings.PostLogoutRedirectUri = this._authRoutesProvider.PostLogoutRedirectUri;
        this.IdentityServiceSettings.FlowIdpSettings.RedirectUri = this._authRoutesProvider.RedirectUri;
        this.IdentityServiceSettings.FlowIdpSettings.PostLogoutRedirectUri = this._authRoutesProvider.RedirectUri;
    }

    public void OverwriteSettings(RemoteAppSettings appSettings)
    {
        // A null argument changes nothing, including CurrentCollectionsTerm.
        if (appSettings == null)
        {
            return;
        }

        // A missing remote entry yields null through the null-conditional operator, and
        // GetSettingValue then keeps the current value.
        this.LoggingSettings.ApplicationInsights.ConnectionString = GetSettingValue(this.LoggingSettings.ApplicationInsights.ConnectionString, appSettings.ApplicationInsightsConnectionString?.EffectiveValue);
        this.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId = GetSettingValue(this.KnowledgeCollectionServiceSettings.KnowledgeCaptureDriveId, appSettings.KnowledgeCaptureDriveId?.EffectiveValue);
        // When the remote term is absent, CollectionsTerm.Collections is passed instead, so if
        // that is an enum or a non-empty string it replaces the configured term rather than
        // keeping it.
        this.KnowledgeCollectionServiceSettings.CollectionsTerm = GetSettingValue(this.KnowledgeCollectionServiceSettings.CollectionsTerm, appSettings.CollectionsTerm?.EffectiveValue ?? CollectionsTerm.Collections);
        this.HomepageCustomizationJson = GetSettingValue(this.HomepageCustomizationJson, appSettings.HomepageCustomizationJson?.EffectiveValue);
        // A missing remote value becomes false, and because GetSettingValue always returns a bool
        // argument, switching is turned off; for example, current true with no remote entry ends
        // as false.
        this.AllowEnvironmentSwitching = GetSettingValue(this.AllowEnvironmentSwitching, appSettings.AllowEnvironmentSwitching?.EffectiveValue ?? false);
        // Copies the resolved term into a statically imported member so code outside this instance
        // sees the same value.
        CurrentCollectionsTerm = this.KnowledgeCollectionServiceSettings.CollectionsTerm;
    }

    /// <summary>
    /// Only the logging and knowledge collection sections are rebound, and the homepage JSON is
    /// cleared; AllowEnvironmentSwitching and CurrentCollectionsTerm keep their overwritten values.
    /// </summary>
    public void RevertSettingsToDefault()
    {
        this.LoggingSettings = this._configuration.GetSection("UnifiedClient:Logging").Get<LoggingSettings>() ?? new LoggingSettings();
        this.KnowledgeCollectionServiceSettings = this._configuration.GetSection("UnifiedClient:KnowledgeCollectionServiceSettings").Get<KnowledgeCollectionServiceSettings>() ?? new KnowledgeCollectionServiceSettings();
        this.HomepageCustomizationJson = string.Empty;
    }

    /// <summary>
    /// Runs synchronously. If GetEnvironmentString returns an empty string or no matching embedded
    /// resource exists, nothing changes.
    /// </summary>
    public void UpdateAppEnvironmentAsync(AppEnvironment appEnvironment)
    {
        string envString = GetEnvironmentString(appEnvironment);

        if (!string.IsNullOrEmpty(envString))
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource name is built from the environment string, so the string "x" loads
            // Selrodex.UnifiedClient.Services.environmentappsettings_x.json.
            using (var stream = assembly.GetManifestResourceStream($"Selrodex.UnifiedClient.Services.environmentappsettings_{envString}.json"))
            {
                if (stream != null)
                {
                    ((IConfigurationBuilder)this._configuration).AddJsonStream(stream);
                    // Runs inside the using block, while the stream is still open. Rebinding
                    // replaces the LoggingSettings and KnowledgeCollectionServiceSettings objects,
                    // so remote values written into them by OverwriteSettings are lost until it is
                    // called again.
                    this.ApplySettings();
                }
            }
        }
    }

    /// <summary>
    /// Chooses between a current and an incoming value. Null always keeps the current value. An
    /// empty string keeps it, and a non-empty string replaces it. A bool or enum always replaces
    /// it. Any other type keeps the current value. For example, ("a", "") gives "a", ("a", "b")
    /// gives "b", and (true, false) gives false.
    /// </summary>
    private static T GetSettingValue<T>(T initialValue, T newValue)
    {
        if (newValue != null)
        {
            if (newValue is string s)
            {
                return string.IsNullOrEmpty(s) ? initialValue : newValue;
            }

            if (newValue is bool || newValue is Enum)
            {
                return newValue;
            }
        }

        return initialValue;
    }
}
