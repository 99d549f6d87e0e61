/*
 * Registers the client's view models with the dependency-injection container and then runs the
 * service layer's start-up configuration once the provider exists. AddUnifiedClientViewModels
 * first pulls in the service layer, then AutoMapper, the file-download service, the view models
 * themselves and two API health checks, and returns the same collection so calls can be chained.
 * ConfigureUnifiedClientViewModelsAsync is the second half of that pairing: it is meant to run on
 * the built provider and only forwards to the service layer's own configuration. Most view models
 * are singletons whose state lives as long as the root provider, while a smaller set is transient
 * and built fresh for each resolution.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper.EquivalencyExpression;
using BlazorDownloadFile;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.ViewModels.ApiClient;
using Selrodex.UnifiedClient.ViewModels.Branch;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.CallTranscript;
using Selrodex.UnifiedClient.ViewModels.DebugViewModels;
using Selrodex.UnifiedClient.ViewModels.Fluid;
using Selrodex.UnifiedClient.ViewModels.Ida;
using Selrodex.UnifiedClient.ViewModels.Image;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Settings;
using Selrodex.UnifiedClient.ViewModels.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// Holds the view-model layer's extension methods for the host's service collection and for the
/// provider built from it.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Fills the collection and returns the same instance. Because nearly every view model goes
    /// through TryAdd, a host that registers one of these interfaces before calling this method
    /// keeps its own implementation, and calling the method twice adds no duplicate view-model
    /// registrations.
    /// </summary>
    public static IServiceCollection AddUnifiedClientViewModels(this IServiceCollection services)
    {
        // Runs before any view model is added so that the service registrations the view models
        // depend on are present. Any view-model interface that this call already registers is then
        // skipped by the TryAdd calls below.
        services.AddUnifiedClientServices();

        // Scans this assembly for AutoMapper profiles. AddCollectionMappers enables
        // equivalency-based collection mapping, so a mapping can update items in an existing
        // destination collection that match by the configured equivalence instead of replacing the
        // whole collection.
        services.AddAutoMapper(m => m.AddCollectionMappers(), Assembly.GetExecutingAssembly());
        
        // Called directly rather than through TryAdd, with a transient lifetime, so each consumer
        // receives its own download service instance.
        services.AddBlazorDownloadFile(ServiceLifetime.Transient);
        // A singleton is created once per root provider and shared by every page and component
        // that resolves it. Any state it holds, such as selections or loaded lists, therefore
        // persists across navigation until the provider is disposed.
        services.TryAddSingleton<ILayoutModel, LayoutModel>();
        services.TryAddSingleton<IAuthViewModel, AuthViewModel>();
        services.TryAddSingleton<IAvatarMenuViewModel, AvatarMenuViewModel>();
        services.TryAddSingleton<IAudioManagerViewModel, AudioManagerViewModel>();
        services.TryAddSingleton<IClipboardViewModel, ClipboardViewModel>();
        services.TryAddSingleton<ISearchViewModel, SearchViewModel>();
        services.TryAddSingleton<IUserManagementViewModel, UserManagementViewModel>();
        services.TryAddSingleton<IApiClientSettingsViewModel, ApiClientSettingsViewModel>();
        services.TryAddSingleton<IIndexViewModel, IndexViewModel>();
        services.TryAddSingleton<ICallAgentViewModel, CallAgentViewModel>();
        services.TryAddSingleton<IMultiParticipantCommunicationViewModel, MultiParticipantCommunicationViewModel>();
        services.TryAddSingleton<ICallViewModel, CallViewModel>();
        services.TryAddSingleton<IConnectingViewModel, ConnectingViewModel>();
        services.TryAddSingleton<IChatRootViewModel, ChatRootViewModel>();
        services.TryAddSingleton<IChatViewModel, ChatViewModel>();
        services.TryAddSingleton<IIdaChatViewModel, IdaChatViewModel>();
        services.TryAddSingleton<IChatListViewModel, ChatListViewModel>();
        services.TryAddSingleton<IAnalyticsViewModel, AnalyticsViewModel>();
        services.TryAddSingleton<ICameraViewModel, CameraViewModel>();
        // Transient registrations like this one yield a new instance on each resolution. They suit
        // view models that carry per-use state, such as one per dialog or list item, which must
        // not leak between consumers.
        services.TryAddTransient<ISelectCameraViewModel, SelectCameraViewModel>();
        services.TryAddSingleton<ILayoutViewModel, LayoutViewModel>();
        services.TryAddSingleton<IAddParticipantViewModel, AddParticipantViewModel>();
        services.TryAddSingleton<IContactsViewModel, ContactsViewModel>();
        services.TryAddSingleton<IComputerVisionViewModel, ComputerVisionViewModel>();
        services.TryAddSingleton<IParticipantsViewModel, ParticipantsViewModel>();
        services.TryAddSingleton<IWorkflowViewModel, WorkflowViewModel>();
        services.TryAddSingleton<IAppIntegrationViewModel, AppIntegrationViewModel>();
        services.TryAddSingleton<INavMenuViewModel, NavMenuViewModel>();
        services.TryAddSingleton<IAuthenticatorViewModel, AuthenticatorViewModel>();
        services.TryAddSingleton<IMicrosoftAuthenticationViewModel, MicrosoftAuthenticationViewModel>();
		services.TryAddSingleton<IFlowAuthenticationViewModel, FlowAuthenticationViewModel>();
		services.TryAddSingleton<IJoinMeetingViewModel, JoinMeetingViewModel>();
        services.TryAddSingleton<IDeviceSettingsViewModel, DeviceSettingsViewModel>();
        services.TryAddSingleton<ICallSpotlightViewModel, CallSpotlightViewModel>();
        services.TryAddTransient<ICameraPreviewViewModel, CameraPreviewViewModel>();
        services.TryAddSingleton<IAboutViewModel, AboutViewModel>();
        services.TryAddTransient<IKnowledgeCollectionsViewModel, KnowledgeCollectionsViewModel>();
        services.TryAddSingleton<ICustomAppSettingsViewModel, CustomAppSettingsViewModel>();
        services.TryAddResolvableSingleton<IAppViewModel, AppViewModel>();
        services.TryAddResolvableSingleton<IBranchIOViewModel, BranchIOViewModel>();
        services.TryAddSingleton<IBaseAppConfigurationViewModel, BaseAppConfigurationViewModel>();
        services.TryAddSingleton<IOrgAppConfigurationViewModel, OrgAppConfigurationViewModel>();
    	services.TryAddSingleton<IGroupSettingsAppConfigurationViewModel, GroupSettingsAppConfigurationViewModel>();
        services.TryAddSingleton<IKnowledgeActionViewModel, KnowledgeActionViewModel>();
        services.TryAddSingleton<ICalendarViewModel, CalendarViewModel>();
        services.TryAddTransient<ICalendarEventViewModel, CalendarEventViewModel>();
        services.TryAddSingleton<IUnauthorizedViewModel, UnauthorizedViewModel>();
        services.TryAddTransient<IKnowledgeCollectionThumbnailViewModel, KnowledgeCollectionThumbnailViewModel>();
        services.TryAddSingleton<IContactsActionViewModel, ContactsActionViewModel>();
        services.TryAddTransient<IScheduledJobGroupViewModel, ScheduledJobGroupViewModel>();
        services.TryAddSingleton<IAddParticipantToChatViewModel, AddParticipantToChatViewModel>();
        services.TryAddTransient<IKnowledgeCollectionCallDetailsViewModel, KnowledgeCollectionCallDetailsViewModel>();
        services.TryAddSingleton<ICallOptionsDrawerViewModel, CallOptionsDrawerViewModel>();
        services.TryAddSingleton<IAppBarViewModel, AppBarViewModel>();
        services.TryAddSingleton<IIdaDocumentSourceListViewModel, IdaDocumentSourceListViewModel>();
        services.TryAddTransient<IIdaDocumentSourceViewModel, IdaDocumentSourceViewModel>();
        services.TryAddTransient<IIdaReferenceViewModel, IdaReferenceViewModel>();
        services.TryAddTransient<INowAvatarViewModel, NowAvatarViewModel>();
        services.TryAddSingleton<IIdaChatSuggestionsViewModel, IdaChatSuggestionsViewModel>();
        services.TryAddSingleton<IIdaContentCuratorViewModel, IdaContentCuratorViewModel>();
        services.TryAddResolvableSingleton<IIdaCaptionSuggestionsViewModel, IdaCaptionSuggestionsViewModel>();
        services.TryAddSingleton<IIdaDashboardViewModel, IdaDashboardViewModel>();
        services.TryAddSingleton<IIdaFeedbackContentViewModel, IdaFeedbackContentViewModel>();
        services.TryAddSingleton<IUploadProgressViewModel, UploadProgressViewModel>();
        services.TryAddSingleton<IHomeScreenActionCardsViewModel, HomeScreenActionCardsViewModel>();
        services.TryAddSingleton<IEndOfCallViewModel, EndOfCallViewModel>();
        services.TryAddTransient<ICallTranscriptionViewModel, CallTranscriptionViewModel>();
        // The implementation is named through the CallTranscript.Internal namespace, which is not
        // among the using directives, so it has to be qualified in place.
        services.TryAddTransient<ICallTranscriptViewModel, CallTranscript.Internal.CallTranscriptViewModel>();
        services.TryAddSingleton<IReportGenerationProgressViewModel, ReportGenerationProgressViewModel>();
        services.TryAddSingleton<IKnowledgeCollectionInfoViewModel, KnowledgeCollectionInfoViewModel>();
        services.TryAddTransient<IKnowledgeCollectionTimelineViewModel, KnowledgeCollectionTimelineViewModel>();
        services.TryAddSingleton<IKnowledgeCollectionToastManagerViewModel, KnowledgeCollectionToastManagerViewModel>();
        services.TryAddTransient<IBaseKnowledgeCollectionViewModel, BaseKnowledgeCollectionViewModel>();
        services.TryAddTransient<IKnowledgeCollectionDetailsViewModel, KnowledgeCollectionDetailsViewModel>();
        services.TryAddTransient<IKnowledgeCollectionTagsViewModel, KnowledgeCollectionTagsViewModel>();
        services.TryAddTransient<IRenameKnowledgeCollectionViewModel, RenameKnowledgeCollectionViewModel>();
        services.TryAddTransient<IShareKnowledgeCollectionViewModel, ShareKnowledgeCollectionViewModel>();
        services.TryAddSingleton<IFluidTestViewModel, Fluid.FluidTestViewModel>();
        services.TryAddSingleton<ICallContainerMapsViewModel, Fluid.CallContainerMapsViewModel>();
        services.TryAddTransient<IAnnotationsViewModel, AnnotationsViewModel>();
        services.TryAddTransient<IAnnotationCanvasViewModel, AnnotationCanvasViewModel>();
        services.TryAddSingleton<IAnnotationTestViewModel, AnnotationTestViewModel>();
        services.TryAddSingleton<IImagePreviewViewModel, ImagePreviewViewModel>();
        services.TryAddSingleton<IPushNotificationActionHandlerViewModel, PushNotificationActionHandlerViewModel>();
        services.TryAddSingleton<ICreateOrUpdateMeetingViewModel, CreateOrUpdateMeetingViewModel>();
        // Qualified by its full namespace path because its Internal namespace is not imported at
        // the top of the file.
        services.TryAddSingleton<IClosedCaptionsCallSettingsViewModel, ViewModels.Call.Internal.ClosedCaptionsCallSettingsViewModel>();
        services.TryAddSingleton<IHealthViewModel, HealthViewModel>();
        // Adds two checks that both use ApiHealthCheck. Each is type-activated, so its instance is
        // built from container services plus the trailing string, which is passed as a constructor
        // argument. The null failure status means a failing check reports the default Unhealthy.
        // The tag arrays let health endpoints or queries pick these checks by tag.
        services.AddHealthChecks()
            .AddTypeActivatedCheck<ApiHealthCheck>("CallRecordingApi", null, new[] { "CALL_RECORDING_API" }, "CALL_RECORDING_API")
            .AddTypeActivatedCheck<ApiHealthCheck>("CallTranscriptionApi", null, new[] { "CALL_TRANSCRIPTION_API" }, "KNOWLEDGE_COLLECTIONS_REST_API");
        // Registration order among these TryAdd calls does not affect resolution; only the first
        // registration for each interface counts.
        services.TryAddSingleton<ICallRecordingViewModel, CallRecordingViewModel>();
        services.TryAddSingleton<IAppEnvironmentViewModel, AppEnvironmentViewModel>();
        services.TryAddTransient<IKnowledgeCollectionMoreMenuViewModel, KnowledgeCollectionMoreMenuViewModel>();
        services.TryAddSingleton<IImageViewerViewModel, ImageViewerViewModel>();
        services.TryAddSingleton<IKnowledgeCollectionViewerViewModel, KnowledgeCollectionViewerViewModel>();
        services.TryAddSingleton<IDocumentViewerViewModel, DocumentViewerViewModel>();
        services.TryAddTransient<ISpotlightImageViewModel, SpotlightImageViewModel>();
        services.TryAddTransient<IUploadImageViewModel, UploadImageViewModel>();
        services.TryAddSingleton<ICustomMessageViewModel, CustomMessageViewModel>();
        services.TryAddSingleton<IMuteAllViewModel, MuteAllViewModel>();
        services.TryAddSingleton<IUserSettingsViewModel, UserSettingsViewModel>();
        services.TryAddSingleton<IVideoTileViewModel, VideoTileViewModel>();
        services.TryAddSingleton<IVideoViewerViewModel, VideoViewerViewModel>();
        services.TryAddTransient<IVideoRecordingMoreMenuViewModel, VideoRecordingMoreMenuViewModel>();
        services.TryAddSingleton<ILocalCallRecordingViewModel, LocalCallRecordingViewModel>();
        services.TryAddSingleton<IParticipantsListViewModel, ParticipantsListViewModel>();
        services.TryAddSingleton<IDivisionsViewModel, DivisionsViewModel>();
        services.TryAddTransient<IContactListsViewModel, ContactListsViewModel>();
        services.TryAddSingleton<ILocalRecordingRequestViewModel, LocalRecordingRequestViewModel>();
        services.TryAddSingleton<IVideoQualitySettingsViewModel, VideoQualitySettingsViewModel>();
        services.TryAddSingleton<IPushNotificationPromptViewModel, PushNotificationPromptViewModel>();
        services.TryAddSingleton<IMicrophoneControlRequestViewModel, MicrophoneControlRequestViewModel>();
        services.TryAddSingleton<ICameraControlRequestViewModel, CameraControlRequestViewModel>();
        services.TryAddSingleton<IFlashlightViewModel, FlashlightViewModel>();
        services.TryAddSingleton<IFlashlightControlRequestViewModel, FlashlightControlRequestViewModel>();
        services.TryAddTransient<IKnowledgeCollectionItemInfoViewModel, KnowledgeCollectionItemInfoViewModel>();
        services.TryAddTransient<IKnowledgeCollectionManagedMetadataCategoriesViewModel, KnowledgeCollectionManagedMetadataCategoriesViewModel>();
        services.TryAddTransient<IKnowledgeCollectionManagedMetadataTagsViewModel, KnowledgeCollectionManagedMetadataTagsViewModel>();
        services.TryAddSingleton<IMuteControlViewModel, MuteControlViewModel>();
        services.TryAddSingleton<IMediaProfilesViewModel, MediaProfilesViewModel>();
        services.TryAddSingleton<ILocalScreenShareViewModel, LocalScreenShareViewModel>();
        // Returning the collection lets the host chain further registrations after this call.
        return services;
    }
    
    /// <summary>
    /// Runs against the provider built from the collection filled by AddUnifiedClientViewModels, so
    /// it must be called after that method and after the provider is built. It adds no
    /// view-model-specific configuration step of its own.
    /// </summary>
    public static async Task ConfigureUnifiedClientViewModelsAsync(this IServiceProvider services)
    {
        // Awaited so that the caller sees the service layer's configuration as finished, and gets
        // any exception it throws, before it continues start-up.
        await services.ConfigureUnifiedClientServices();
    }
}
