/*
 * Registers the client's services, named HTTP clients and authorization policies in a dependency
 * injection container, and later awaits the startup of the registered singletons.
 * AddUnifiedClientServices adds a memory cache, named HTTP clients and many singletons, then calls
 * AddUnifiedClientAuthorization for the handlers and policies. Most singletons go through
 * TryAddResolvableSingleton, which also appends the service type to a static list. After the
 * provider is built, ConfigureUnifiedClientServices walks that list in registration order,
 * resolves each type and awaits Initialization on those that implement IServiceBase. The Add
 * methods must therefore run before ConfigureUnifiedClientServices; with an empty list nothing is
 * resolved or awaited.
 */
using AutoMapper;
using Selrodex.CommunicationsApi.ACS.RazorLib;
using Selrodex.UnifiedClient.Services.Api.Flow;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Services.Fluid;
using Selrodex.UnifiedClient.Services.MediaRecorder;
using Selrodex.UnifiedClient.Services.Models.JS;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Services.Services.AI;
using Selrodex.UnifiedClient.Services.Services.ApiClient;
using Selrodex.UnifiedClient.Services.Services.Call;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Services.Services.PushNotifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Reflection;

namespace Selrodex.UnifiedClient.Services;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Static, so one list is shared by every IServiceCollection in the process. Its order is the
    /// registration order, and ConfigureUnifiedClientServices awaits initializations in that same
    /// order.
    /// </summary>
    private static readonly List<Type> servicesToResolve = new();

    /// <summary>
    /// Returns the same collection so calls can be chained. Registrations use TryAdd almost
    /// everywhere, so a host that registered one of these service types first keeps its own
    /// implementation.
    /// </summary>
    public static IServiceCollection AddUnifiedClientServices(this IServiceCollection services)
    {
        // Registers IMemoryCache for services that take it as a dependency.
        services.AddMemoryCache();
        services.AddApiHttpClients();

        // Named clients are looked up by exact name through IHttpClientFactory.CreateClient, so
        // consumers must use these same strings. No configuration delegate is passed here.
        services.AddHttpClient("FLOW_REST_API");
        services.AddHttpClient("DOCLINK_API");
        services.AddHttpClient("WORKSPACE_REST_API");
        services.AddHttpClient("GRAPH_SEARCH_REST_API");
        services.AddHttpClient("GRAPH_DRIVE_REST_API");
        services.AddHttpClient("GRAPH_CONTACTS_API");
        services.AddHttpClient("GRAPH_CALENDAR_API");
        services.AddHttpClient("GRAPH_PROFILE_PICTURE_API");
        services.AddHttpClient("IDA_API");

        // Scoped rather than singleton. TryAddScoped skips it if the host already registered an
        // AuthenticationStateProvider.
        services.TryAddScoped<AuthenticationStateProvider, UCAuthenticationStateProvider>();

        //Services
        services.AddAutoMapper(Assembly.GetExecutingAssembly());
        // Plain AddTransient: each resolution builds a new JSModuleHelper. A second call adds
        // another descriptor instead of being skipped, and a single resolve takes the last one.
        services.AddTransient<IJSModuleHelper, JSModuleHelper>();
        // Plain TryAddSingleton does not add the type to servicesToResolve, so
        // ConfigureUnifiedClientServices never resolves it eagerly or awaits any initialization it
        // has.
        services.TryAddSingleton<IFeatureFlagProvider, FeatureFlagProvider>();
        // The first resolvable singleton, so its Initialization is the first one awaited by
        // ConfigureUnifiedClientServices. Later lines follow in the order written.
        services.TryAddResolvableSingleton<IAppConfigurationWebProvider, AppConfigurationWebProvider>();
        services.TryAddResolvableSingleton<IAppConfigurationService, AppConfigurationService>();
        services.TryAddResolvableSingleton<IIdaDocumentSourceProvider, IdaDocumentSourceWebProvider>();
        services.TryAddResolvableSingleton<IIdaDocumentSourceService, IdaDocumentSourceService>();
        // SettingsService is registered as its own concrete type. The next two lines forward both
        // interfaces to it through factories, so all three resolve to one instance. Mapping each
        // interface to SettingsService directly would create separate instances instead.
        services.TryAddSingleton<SettingsService>();
        services.TryAddSingleton<ISettingsService>(x => x.GetRequiredService<SettingsService>());
        services.TryAddSingleton<ISettingsProvider>(x => x.GetRequiredService<SettingsService>());
        // TryAddEnumerable adds this logger provider beside any others. It skips only when the
        // same implementation type is already registered for ILoggerProvider, so the logging
        // system reaches every provider.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, ApplicationInsightsLoggerProvider>());
        services.TryAddResolvableSingleton<IApplicationInsightsProvider, ApplicationInsightsProvider>();
        services.TryAddResolvableSingleton<IApplicationInsightsService, ApplicationInsightsService>();
        // Forwards to the IIdentityService singleton registered further down. The factory runs on
        // first request, so the order of registration lines does not matter, and both types share
        // one instance.
        services.TryAddSingleton<IAccessTokenProvider>(x => x.GetRequiredService<IIdentityService>()); ;
        services.TryAddSingleton<IClientCredentialTokenProvider, Auth.ClientCredentialTokenProvider>();
        services.TryAddSingleton<IPublicClientApplicationFactory, PublicClientApplicationFactory>();
        services.TryAddSingleton<IMsalAuthProvider, MsalAuthProvider>();
        services.TryAddSingleton<IOidcClientFactory, OidcClientFactory>();
        services.TryAddSingleton<IIdentityModelAuthProvider, IdentityModelAuthProvider>();
        services.TryAddResolvableSingleton<IAppLifecycleService, AppLifecycleService>();
        services.TryAddResolvableSingleton<IMessengerService, MessengerService>();
        services.TryAddResolvableSingleton<IBaseServices, BaseServices>();
        services.TryAddResolvableSingleton<IIdentityService, IdentityService>();
        services.TryAddResolvableSingleton<IAuthService, AuthService>();
        services.TryAddResolvableSingleton<IAuthenticationService, AuthenticationService>();
        services.TryAddResolvableSingleton<IAcsAccessTokenService, AcsAccessTokenService>();
        services.TryAddResolvableSingleton<IFlowWebProvider, FlowWebProvider>();
        services.TryAddResolvableSingleton<IFlowService, FlowService>();
        services.TryAddResolvableSingleton<ISearchService, SearchService>();
        services.TryAddResolvableSingleton<IDocLinkProvider, DocLinkProvider>();
        services.TryAddResolvableSingleton<IWorkspaceContentWebProvider, WorkspaceContentWebProvider>();
        services.TryAddResolvableSingleton<ICallService, CallService>();
        services.TryAddResolvableSingleton<ICallTranscriptProvider, CallTranscriptProvider>();
        services.TryAddResolvableSingleton<ICallTranscriptService, CallTranscriptService>();
        services.TryAddResolvableSingleton<IDeviceManagerService, DeviceManagerService>();
        services.TryAddResolvableSingleton<IAzureCommunicationService, AzureCommunicationService>();
        services.TryAddResolvableSingleton<IChatService, ChatService>();
        services.TryAddResolvableSingleton<IPushNotificationsApiWebProvider, PushNotificationsApiWebProvider>();
        services.TryAddResolvableSingleton<IAnalyticsProvider, AnalyticsWebProvider>();
        services.TryAddResolvableSingleton<IAnalyticsService, AnalyticsService>();
        services.TryAddResolvableSingleton<ICameraService, CameraService>();
        services.TryAddResolvableSingleton<IImageCacheService, ImageCacheService>();
        services.TryAddResolvableSingleton<IComputerVisionWebProvider, ComputerVisionWebProvider>();
        services.TryAddResolvableSingleton<IComputerVisionService, ComputerVisionService>();
        services.TryAddResolvableSingleton<IAppIntegrationService, AppIntegrationService>();
        services.TryAddResolvableSingleton<IBranchIOService, BranchIOService>();
        services.TryAddResolvableSingleton<IUsageAnalyticsService, UsageAnalyticsService>();
        services.TryAddResolvableSingleton<IUserService, UserService>();
        services.TryAddResolvableSingleton<IKnowledgeCollectionService, KnowledgeCollectionService>();
        services.TryAddResolvableSingleton<IKnowledgeCollectionWebProvider, KnowledgeCollectionWebProvider>();
        services.TryAddResolvableSingleton<IContentManagementService, ContentManagementService>();
        services.TryAddResolvableSingleton<IScreenCaptureService, ScreenCaptureService>();
        // IdaChatWebProvider also backs IIdaSuggestionProvider below. Each descriptor that names
        // an implementation type gets its own singleton, so these two interfaces receive two
        // separate IdaChatWebProvider instances, unlike the forwarded SettingsService
        // registrations.
        services.TryAddResolvableSingleton<IIdaChatProvider, IdaChatWebProvider>();
        services.TryAddResolvableSingleton<IIdaChatService, IdaChatService>();
        services.TryAddResolvableSingleton<IAskIdaService, AskIdaService>();
        services.TryAddResolvableSingleton<IApiClientService, ApiClientService>();
        services.TryAddResolvableSingleton<IApiClientWebProvider, ApiClientWebProvider>();
        services.TryAddResolvableSingleton<IIdaSuggestionProvider, IdaChatWebProvider>();
        services.TryAddResolvableSingleton<IIdaChatSuggestionService, IdaChatSuggestionService>();
        services.TryAddResolvableSingleton<IIdaCaptionSuggestionService, IdaCaptionSuggestionService>();
        services.TryAddResolvableSingleton<IIdaFeedbackWebProvider, IdaFeedbackWebProvider>();
        services.TryAddResolvableSingleton<IIdaFeedbackService, IdaFeedbackService>();
        services.TryAddResolvableSingleton<IAppService, AppService>();
        services.TryAddResolvableSingleton<IMeetingService, MeetingService>();
        services.TryAddResolvableSingleton<ICallingEventService, CallingEventService>();
        services.TryAddResolvableSingleton<ICallingEventWebProvider, CallingEventWebProvider>();
        services.TryAddResolvableSingleton<IDocumentSearchService, DocumentSearchService>();
        services.TryAddResolvableSingleton<IFluidServiceProvider, AzureFluidRelayProvider>();
        services.TryAddResolvableSingleton<ICallContainerMapsProvider, CallContainerMapsProvider>();
        services.TryAddResolvableSingleton<IAnnotationService, AnnotationService>();
        services.TryAddResolvableSingleton<IUserSettingsService, UserSettingsService>();
        services.TryAddResolvableSingleton<IUserManagementService, UserManagementService>();
        services.TryAddResolvableSingleton<IMediaRecorderService, MediaRecorderService>();
        services.TryAddResolvableSingleton<IObjectUrlCacheService, ObjectUrlCacheService>();
        services.TryAddResolvableSingleton<IOSInfoService, OSInfoService>();
        services.TryAddResolvableSingleton<IRecordingBlobObjectStoreService, RecordingBlobObjectStoreService>();
        services.TryAddResolvableSingleton<IRecordingBlobManagementService, RecordingBlobManagementService>();
        services.TryAddResolvableSingleton<IBrowserDownloadService, BrowserDownloadService>();

        // Authorization handlers and policies come with every call of AddUnifiedClientServices, so
        // callers need not add them separately.
        services.AddUnifiedClientAuthorization();
        services.AddMicrosoftGraphClient();
        // These registrations come after AddMicrosoftGraphClient, so they sit later in
        // servicesToResolve and are initialized after every resolvable singleton above.
        services.TryAddResolvableSingleton<IGraphSearchWebProvider, GraphSearchWebProvider>();
        services.TryAddResolvableSingleton<IGraphDriveWebProvider, GraphDriveWebProvider>();
        services.TryAddResolvableSingleton<IImageProvider, GraphImageProvider>();
        services.TryAddResolvableSingleton<IImageService, ImageService>();
        services.TryAddResolvableSingleton<IContactsProvider, GraphContactsProvider>();
        services.TryAddResolvableSingleton<IContactsApiProvider, ContactsApiProvider>();
        services.TryAddResolvableSingleton<IVersion1ContactsService, Version1ContactsService>();
        services.TryAddResolvableSingleton<IVersion2ContactsService, Version2ContactsService>();
        services.TryAddResolvableSingleton<IContactsServiceSingleton, ContactsServiceSingleton>();
        services.TryAddResolvableSingleton<IGraphCalendarProvider, GraphCalendarProvider>();
        services.TryAddResolvableSingleton<IMeetingsCalendarProvider, MeetingsCalendarProvider>();
        services.TryAddResolvableSingleton<ICalendarService, CalendarService>();
        services.TryAddResolvableSingleton<IAppEnvironmentService, AppEnvironmentService>();
        services.TryAddResolvableSingleton<IGraphGroupWebProvider, GraphGroupWebProvider>();
        services.TryAddResolvableSingleton<IGroupsApiWebProvider, GroupsApiWebProvider>();
        services.TryAddResolvableSingleton<ISpotlightImageService, SpotlightImageService>();
        services.TryAddResolvableSingleton<IRemoteCaptureService, RemoteCaptureService>();
        services.TryAddResolvableSingleton<IStreamPanZoomService, StreamPanZoomService>();
        services.TryAddResolvableSingleton<ILocationService, LocationService>();
        services.TryAddResolvableSingleton<IGraphVideoProvider, GraphVideoProvider>();
        services.TryAddResolvableSingleton<IVideoService, VideoService>();
        services.TryAddResolvableSingleton<IDivisionsService, DivisionsService>();
        // Last entry in servicesToResolve, so its Initialization is awaited last.
        services.TryAddResolvableSingleton<ITenantService, TenantService>();

        return services;
    }

    /// <summary>
    /// Also callable on its own. The handlers use AddSingleton, not TryAdd, so each call adds
    /// another set of handlers. Policies with the same name replace earlier ones, because
    /// AuthorizationOptions stores them by name.
    /// </summary>
    public static IServiceCollection AddUnifiedClientAuthorization(this IServiceCollection services)
    {
        //Authorization Handlers
        services.AddSingleton<IAuthorizationHandler, LicenseRequirement.LicenseAuthorizationHandler>();
        // Each handler is nested in the requirement class it serves. A requirement succeeds only
        // when a registered handler marks it as met, so removing a handler line makes every policy
        // using that requirement fail.
        services.AddSingleton<IAuthorizationHandler, FeatureFlagRequirement.FeatureFlagAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, AnyFeatureFlagRequirement.AnyFeatureFlagAuthorizationHandler>();
        services.AddSingleton<IAuthorizationHandler, AppEnvironmentRequirement.AppEnvironmentAuthorizationHandler>();

        services.AddAuthorizationCore(options =>
        {
            // The default policy applies to authorization without a policy name. All three claim
            // types must be present with any value, and the user must be in USER or GUEST. For
            // example, sub, name, tenant_id and role GUEST pass, while a USER without tenant_id
            // fails.
            options.DefaultPolicy = new AuthorizationPolicyBuilder()
                .RequireClaim("sub")
                .RequireClaim("name")
                .RequireClaim("tenant_id")
                .RequireRole("USER", "GUEST")
                .Build();

            // Named policies contain only the requirements added here, not the default policy's
            // claim and role checks. This one passes "Ida" as both the feature and the role
            // argument of LicenseRequirement.
            options.AddPolicy("Ida", policy =>
            {
                var ftFeature = "Ida";
                var ftRole = "Ida";
                policy.Requirements.Add(new LicenseRequirement(ftFeature, ftRole));
            });

            // Passes null for the second LicenseRequirement argument, unlike the "Ida" policy
            // above, which supplies a role.
            options.AddPolicy("ExternalApplications", policy =>
            {
                var ftFeature = "ExternalApplications";
                policy.Requirements.Add(new LicenseRequirement(ftFeature, null));
            });

            // The feature flag policies from here on each add one FeatureFlagRequirement. The
            // policy name and the flag name are the same string, so a component asks for the
            // policy by the flag's name.
            options.AddPolicy("Flow", policy =>
            {
                var ftFeature = "Flow";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("IdaAdvancedCitation", policy =>
            {
                var ftFeature = "IdaAdvancedCitation";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("IdaSharePointSource", policy =>
            {
                var ftFeature = "IdaSharePointSource";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("IdaFeedback", policy =>
            {
                var ftFeature = "IdaFeedback";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("PowerBI", policy =>
            {
                var ftFeature = "PowerBI";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("CognitiveSearch", policy =>
            {
                var ftFeature = "CognitiveSearch";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("CallTranscription", policy =>
            {
                var ftFeature = "CallTranscription";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("Measurement", policy =>
            {
                var ftFeature = "Measurement";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("VideoAnnotation", policy =>
            {
                var ftFeature = "VideoAnnotation";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("ClosedCaptions", policy =>
            {
                var ftFeature = "ClosedCaptions";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("CustomClosedCaptions", policy =>
            {
                var ftFeature = "CustomClosedCaptions";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("ScheduleMeetings", policy =>
            {
                var ftFeature = "ScheduleMeetings";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("PrivateMeetings", policy =>
            {
                var ftFeature = "PrivateMeetings";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("CallRecording", policy =>
            {
                var ftFeature = "CallRecording";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("GroupSettings", policy =>
            {
                var ftFeature = "GroupSettings";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("GroupContacts", policy =>
            {
                var ftFeature = "GroupContacts";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("ImageViewer", policy =>
            {
                var ftFeature = "ImageViewer";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("SpotlightImage", policy =>
            {
                var ftFeature = "SpotlightImage";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("SpotlightImageInCallRecording", policy =>
            {
                var ftFeature = "SpotlightImageInCallRecording";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("DocumentViewer", policy =>
            {
                var ftFeature = "DocumentViewer";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("RemoteImageCapture", policy =>
            {
                var ftFeature = "RemoteImageCapture";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("AppTheme", policy =>
            {
                var ftFeature = "AppTheme";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("VideoRecording", policy =>
            {
                var ftFeature = "VideoRecording";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            // The policy name must match the flag name exactly, including case, like every other
            // feature flag policy in this method.
            options.AddPolicy("IOSSquishedVideoBugFix", policy =>
            {
                var ftFeature = "IOSSquishedVideoBugFix";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("LocalCallRecording", policy =>
            {
                var ftFeature = "LocalCallRecording";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("Divisions", policy =>
            {
                var ftFeature = "Divisions";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("ParticipantsList", policy =>
            {
                var ftFeature = "ParticipantsList";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("WebPushNotifications", policy =>
            {
                var ftFeature = "WebPushNotifications";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("UploadFiles", policy =>
            {
                var ftFeature = "UploadFiles";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("UploadFilesVideoRecording", policy =>
            {
                // Unlike the single-flag policies, this lists two flag names in one
                // AnyFeatureFlagRequirement handled by its own handler. The policy name joins both
                // flags.
                var ftFeatures = new string[] { "VideoRecording", "UploadFiles" };
                policy.Requirements.Add(new AnyFeatureFlagRequirement(ftFeatures));
            });

            options.AddPolicy("UserManagement", policy =>
            {
                var ftFeature = "UserManagement";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("NewParticipantsLayout", policy =>
            {
                var ftFeature = "NewParticipantsLayout";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            options.AddPolicy("ManagedMetadata", policy =>
            {
                var ftFeature = "ManagedMetadata";
                policy.Requirements.Add(new FeatureFlagRequirement(ftFeature));
            });

            // Passes the flag name inline instead of through a local variable; the resulting
            // requirement is built the same way as above.
            options.AddPolicy("SharePointFileDownload", policy =>
            {
                policy.Requirements.Add(new FeatureFlagRequirement("SharePointFileDownload"));
            });

            options.AddPolicy("AppsAndIntegrations", policy =>
            {
                policy.Requirements.Add(new FeatureFlagRequirement("AppsAndIntegrations"));
            });

            options.AddPolicy("UserManual", policy =>
            {
                policy.Requirements.Add(new FeatureFlagRequirement("UserManual"));
            });

            // The only requirement built with no arguments, so whatever
            // AppEnvironmentAuthorizationHandler checks comes from the handler itself, not from
            // this policy.
            options.AddPolicy("AppEnvironmentSwitching", policy =>
            {
                policy.Requirements.Add(new AppEnvironmentRequirement());
            });
        });

        // Returns the same collection so it can be chained.
        return services;
    }

    /// <summary>
    /// Registers a singleton and records TService for startup initialization. The list append runs
    /// even when TryAddSingleton skips an existing registration. Resolving then yields the existing
    /// implementation, not TImplementation, and repeated calls leave duplicate list entries. The
    /// generic constraints guarantee TImplementation is assignable to TService.
    /// </summary>
    public static void TryAddResolvableSingleton<TService, TImplementation>(this IServiceCollection collection)
        where TService : class
        where TImplementation : class, TService
    {
        // The container builds TImplementation on first resolve, injecting its constructor
        // dependencies, and reuses that instance afterwards.
        collection.TryAddSingleton(typeof(TService), typeof(TImplementation));
        servicesToResolve.Add(typeof(TService));
    }

    /// <summary>
    /// Call this once on the built provider, after the Add methods. Each listed singleton is
    /// resolved, which constructs it and its dependencies even if it does not implement
    /// IServiceBase. Awaits run one after another, so total startup time is the sum of the waits. A
    /// faulted Initialization throws out of this method, and later services in the list are never
    /// awaited.
    /// </summary>
    public static async Task ConfigureUnifiedClientServices(this IServiceProvider services)
    {
        foreach (var serviceType in servicesToResolve)
        {
            // GetService returns null for a type with no registration, and the pattern test then
            // fails, so missing types are skipped. Services that do not implement IServiceBase are
            // constructed but not awaited.
            if (services.GetService(serviceType) is IServiceBase service)
            {
                // A duplicate list entry awaits the same singleton's task again; a task that has
                // already completed returns at once.
                await service.Initialization;
            }
        }
    }
}
