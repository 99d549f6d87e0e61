/*
 * Declares contracts for a call and collaboration client: interfaces, delegates and enums, with no
 * method bodies. Shared call state covers annotations, spotlighted images, call settings, pan-zoom
 * transformations and a collection timestamp. It is reached two ways: ISharedMapContainer reports
 * changes through events and loads existing entries through per-call callbacks, while
 * ICallSharedMapContainer takes delegates registered once up front. Several services pair
 * IServiceBase<TCode> with INotificationRaiser<TCode, object>, and each pulls its TCode from a
 * notification enum. Settings split into a read view, ISettingsProvider, and a writable
 * ISettingsService that redeclares the same properties with setters. The MediaRecorder and
 * Messages namespaces add recorder contracts and message-kind enums.
 */
namespace Selrodex.UnifiedClient.Services
{
    /// <summary>
    /// Store of keyed shared values. Generic get and set sit beside dedicated members for
    /// annotation sets, per-user annotation items, spotlight images, call settings and pan-zoom
    /// transformations. Every group has its own change event. Loaders hand existing entries to
    /// callbacks that return Task, so a consumer's handler may itself be asynchronous.
    /// </summary>
    public interface ISharedMapContainer
    {
        System.String ContainerId { get; }
        /// <summary>
        /// ICallSharedMapContainer declares the same flag, so either contract can be asked whether
        /// the pan-zoom members apply.
        /// </summary>
        System.Boolean IsPanZoomAvailable { get; }
        System.Threading.Tasks.Task DisconnectAsync();
        /// <summary>
        /// TValue is chosen per call, not fixed for the container, so one container can hold values
        /// of different types under different keys.
        /// </summary>
        System.Threading.Tasks.Task SetSharedMapValueAsync<TValue>(System.String key, TValue value);
        System.Threading.Tasks.Task<TValue> GetSharedMapValueAsync<TValue>(System.String key);
        /// <summary>
        /// Annotations are addressed in up to three levels: set id, then user key, then item key.
        /// This checks only the first level.
        /// </summary>
        System.Threading.Tasks.Task<System.Boolean> GetAnnotationSetSharedMapValueExistsAsync(System.String setid);
        System.Threading.Tasks.Task AddAnnotationSetAsync(System.String setid);
        System.Threading.Tasks.Task RemoveAnnotationSetAsync(System.String setid);
        System.Threading.Tasks.Task AddAnnotationUserAsync(System.String setid, System.String userIdKey);
        /// <summary>
        /// The item travels as a JSON string under its key, scoped by set and user. The name has no
        /// Async suffix, but the method returns Task and must be awaited like the rest.
        /// </summary>
        System.Threading.Tasks.Task AddLocalAnnotationItem(System.String setid, System.String userIdKey, System.String key, System.String jsonitem);
        /// <summary>
        /// Takes two callbacks at once: one called with a set id and a flag, one with a set id, a
        /// user key and a flag. A single load can therefore report both the set level and the user
        /// level.
        /// </summary>
        System.Threading.Tasks.Task LoadExistingAnnotationSetsAsync(System.Func<System.String, System.Boolean, System.Threading.Tasks.Task> annotationSetSharedMapCallback, System.Func<System.String, System.String, System.Boolean, System.Threading.Tasks.Task> annotationUserSharedMapCallback);
        /// <summary>
        /// Narrower loader for one set, reusing the same user-level callback shape as
        /// LoadExistingAnnotationSetsAsync.
        /// </summary>
        System.Threading.Tasks.Task LoadExistingAnnotationUsersAsync(System.String setId, System.Func<System.String, System.String, System.Boolean, System.Threading.Tasks.Task> annotationUserSharedMapCallback);
        /// <summary>
        /// Unlike the other loaders it takes no callback and returns a bare Task, so whatever it
        /// loads has to reach consumers some other way, such as the annotation events below.
        /// </summary>
        System.Threading.Tasks.Task LoadExistingAnnotationUserItemsAsync();
        System.Threading.Tasks.Task RemoveLocalAnnotationItem(System.String setid, System.String userIdKey, System.String key);
        /// <summary>
        /// Kept apart from RemoveAnnotationSetAsync. Clearing has its own events,
        /// AnnotationSetSharedMapClear and AnnotationUserSharedMapClear, so consumers can tell a
        /// clear from a removal.
        /// </summary>
        System.Threading.Tasks.Task ClearAnnotationAsync(System.String setid);
        /// <summary>
        /// Takes the spotlight image as a JSON string. SetSpotlightImageSharedMapValueAsync writes
        /// a typed TValue under an image key instead.
        /// </summary>
        System.Threading.Tasks.Task AddSpotlightImageAsync(System.String imageKey, System.String jsonSpotlightImage);
        System.Threading.Tasks.Task RemoveSpotlightImageAsync(System.String imageKey);
        System.Threading.Tasks.Task LoadExistingSpotlightImagesAsync(System.Func<System.String, System.Boolean, System.Threading.Tasks.Task> spotlightImageSharedMapCallback);
        /// <summary>
        /// This callback gets the whole settings dictionary plus a flag in one call, whereas the
        /// other loaders report one key at a time.
        /// </summary>
        System.Threading.Tasks.Task LoadExistingCallSettingsAsync(System.Func<System.Collections.Generic.Dictionary<System.String, System.String>, System.Boolean, System.Threading.Tasks.Task> callSettingsSharedMapCallback);
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.String, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation>> GetAllPanZoomSharedMapValuesAsync();
        /// <summary>
        /// Returns the item as a string, the same type that AddLocalAnnotationItem accepts for
        /// jsonitem.
        /// </summary>
        System.Threading.Tasks.Task<System.String> GetAnnotationUserSharedMapItemAsync(System.String setid, System.String userId, System.String key);
        System.Threading.Tasks.Task<System.Boolean> GetAnnotationUserSharedMapValueExistsAsync(System.String setid, System.String userid);
        System.Threading.Tasks.Task<System.Boolean> GetCallSettingsSharedMapValueExistsAsync(System.String key);
        /// <summary>
        /// Call settings keys and values are plain strings in both directions, matching
        /// SetCallSettingsSharedMapValueAsync.
        /// </summary>
        System.Threading.Tasks.Task<System.String> GetCallSettingsSharedMapValueAsync(System.String key);
        System.Threading.Tasks.Task<System.Boolean> GetSpotlightImageSharedMapValueExistsAsync(System.String imageKey);
        System.Threading.Tasks.Task<TValue> GetSpotlightImageSharedMapValueAsync<TValue>(System.String imageKey);
        System.Threading.Tasks.Task SetSpotlightImageSharedMapValueAsync<TValue>(System.String imageKey, TValue value);
        System.Threading.Tasks.Task SetCallSettingsSharedMapValueAsync(System.String key, System.String value);
        System.Threading.Tasks.Task DeletePanZoomSharedMapValueAsync(System.String key);
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation> GetPanZoomSharedMapValueAsync(System.String key);
        /// <summary>
        /// Lacks the Async suffix that DeletePanZoomSharedMapValueAsync and
        /// GetPanZoomSharedMapValueAsync carry, yet returns Task and must be awaited.
        /// </summary>
        System.Threading.Tasks.Task SetPanZoomSharedMapValue(System.String key, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation streamPanZoomTransformation);
        /// <summary>
        /// Five events share SharedMapValueChangedEventArgs: general, annotation, spotlight, call
        /// settings and pan-zoom. The args type alone cannot show which map changed; only the event
        /// that fired does.
        /// </summary>
        event System.EventHandler<SharedMapValueChangedEventArgs> SharedMapValueChanged;
        event System.EventHandler<SharedMapValueChangedEventArgs> AnnotationSharedMapValueChanged;
        /// <summary>
        /// Annotation sets and users get their own args types and separate clear events, unlike the
        /// other maps.
        /// </summary>
        event System.EventHandler<AnnotationSetSharedMapValueChangedEventArgs> AnnotationSetSharedMapValueChanged;
        event System.EventHandler<AnnotationSetSharedMapClearEventArgs> AnnotationSetSharedMapClear;
        event System.EventHandler<AnnotationUserSharedMapValueChangedEventArgs> AnnotationUserSharedMapValueChanged;
        event System.EventHandler<AnnotationUserSharedMapClearEventArgs> AnnotationUserSharedMapClear;
        event System.EventHandler<SharedMapValueChangedEventArgs> SpotlightImageSharedMapValueChanged;
        event System.EventHandler<SharedMapValueChangedEventArgs> CallSettingsSharedMapValueChanged;
        event System.EventHandler<SharedMapValueChangedEventArgs> PanZoomSharedMapValueChanged;
    }
    /// <summary>
    /// Read view of the application settings. Through INotifyPropertyChanged, consumers learn when
    /// a settings object behind a property is replaced.
    /// </summary>
    public interface ISettingsProvider : System.ComponentModel.INotifyPropertyChanged
    {
        Selrodex.UnifiedClient.Services.Models.Settings.WorkspaceSettings WorkspaceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.LoggingSettings LoggingSettings { get; }
        System.String RegexDocLinkUrl { get; }
        /// <summary>
        /// This one property's type comes from the PlatformInterfaces models namespace; the rest
        /// come from Services.Models.Settings.
        /// </summary>
        Selrodex.UnifiedClient.PlatformInterfaces.Models.Settings.AIWebServiceSettings ComputerVisionServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.AnalyticsServiceSettings AnalyticsServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.SearchServiceSettings SearchServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.ChatServiceSettings ChatServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.FlowServiceSettings FlowServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.AuthServiceSettings AuthServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.UsageAnalyticsServiceSettings UsageAnalyticsServiceSettings { get; }
        /// <summary>
        /// IdentityServiceSettings and FluidServiceSettings are not redeclared in ISettingsService,
        /// so they stay get-only even through the writable contract.
        /// </summary>
        Selrodex.UnifiedClient.Services.Models.Settings.Identity.IdentityServiceSettings IdentityServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.FluidServiceSettings FluidServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.ContactsServiceSettings ContactsServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.KnowledgeCollectionServiceSettings KnowledgeCollectionServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.IdaApiSettings IdaApiSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.OnsightApiServiceSettings OnsightApiServiceSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.AppConfigurationSettings AppConfigurationSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.UsersApiSettings UsersApiSettings { get; }
        /// <summary>
        /// AppsIntegrationSettings and HomepageCustomizationJson already have setters here, so they
        /// are writable even through this read view.
        /// </summary>
        Selrodex.UnifiedClient.Services.Models.Settings.AppsIntegrationSettings AppsIntegrationSettings { get; set; }
        System.String HomepageCustomizationJson { get; set; }
        Selrodex.UnifiedClient.Services.Models.Settings.CaptionIngestSettings CaptionIngestSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.CaptionTranslationSettings CaptionTranslationSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.PushNotificationSettings PushNotificationSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.AuthTokenApiSettings AuthTokenApiSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.CustomClosedCaptionsSettings CustomClosedCaptionsSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.CallRecordingSettings CallRecordingSettings { get; }
        Selrodex.UnifiedClient.Services.Models.Settings.ExternalApplicationSettings ExternalApplicationSettings { get; }
        System.Boolean AllowEnvironmentSwitching { get; }
    }
    /// <summary>
    /// Each `new` member hides its base declaration and adds a setter. Code holding an
    /// ISettingsProvider binds to the getter-only member, code holding ISettingsService to the
    /// redeclared one. A class with one public get/set property implicitly satisfies both.
    /// </summary>
    public interface ISettingsService : Selrodex.UnifiedClient.Services.ISettingsProvider
    {
        /// <summary>
        /// Replaces settings from a RemoteAppSettings object. RevertSettingsToDefault is the
        /// declared way back.
        /// </summary>
        void OverwriteSettings(Selrodex.UnifiedClient.Services.Models.AppConfiguration.RemoteAppSettings appSettings);
        void RevertSettingsToDefault();
        /// <summary>
        /// Returns void despite the Async suffix, so no caller can await its completion or observe
        /// a failure through a Task.
        /// </summary>
        void UpdateAppEnvironmentAsync(Selrodex.UnifiedClient.Utility.AppEnvironment.AppEnvironmentHelper.AppEnvironment appEnvironment);
        
        new Selrodex.UnifiedClient.Services.Models.Settings.WorkspaceSettings WorkspaceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.LoggingSettings LoggingSettings { get; set; }
        new System.String RegexDocLinkUrl { get; set; }
        new Selrodex.UnifiedClient.PlatformInterfaces.Models.Settings.AIWebServiceSettings ComputerVisionServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.AnalyticsServiceSettings AnalyticsServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.SearchServiceSettings SearchServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.ChatServiceSettings ChatServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.FlowServiceSettings FlowServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.AuthServiceSettings AuthServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.UsageAnalyticsServiceSettings UsageAnalyticsServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.ContactsServiceSettings ContactsServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.KnowledgeCollectionServiceSettings KnowledgeCollectionServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.IdaApiSettings IdaApiSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.OnsightApiServiceSettings OnsightApiServiceSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.AppConfigurationSettings AppConfigurationSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.UsersApiSettings UsersApiSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.AppsIntegrationSettings AppsIntegrationSettings { get; set; }
        new System.String HomepageCustomizationJson { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.CaptionIngestSettings CaptionIngestSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.CaptionTranslationSettings CaptionTranslationSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.PushNotificationSettings PushNotificationSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.AuthTokenApiSettings AuthTokenApiSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.CustomClosedCaptionsSettings CustomClosedCaptionsSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.CallRecordingSettings CallRecordingSettings { get; set; }
        new Selrodex.UnifiedClient.Services.Models.Settings.ExternalApplicationSettings ExternalApplicationSettings { get; set; }
        new System.Boolean AllowEnvironmentSwitching { get; set; }
    }
    /// <summary>
    /// The notification code type is SpotlightImageNotificationCode, declared in this namespace. It
    /// is used both as the service's code and as the raiser's code, with object as the payload
    /// type.
    /// </summary>
    public interface ISpotlightImageService : Selrodex.UnifiedClient.Services.IServiceBase<SpotlightImageNotificationCode>, Selrodex.UnifiedClient.Utility.Notification.INotificationRaiser<SpotlightImageNotificationCode, System.Object>
    {
        System.String LocalAcsUserId { get; }
        /// <summary>
        /// Exposed as a mutable List rather than a read-only view.
        /// </summary>
        System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.Call.SpotlightedImage> SpotlightedImages { get; }
        System.Boolean IsCallContainerReady { get; }
        System.Boolean IsImageSpotlightingAvailable { get; }
        System.Boolean IsSpotlightImageInCallRecordingFeatureSet { get; }
        /// <summary>
        /// Spotlights can be looked up by collection and image id, or by user id through
        /// GetSpotlightedImageForUser.
        /// </summary>
        System.Boolean IsImageBeingSpotlighted(System.String collecitionId, System.String imageId);
        Selrodex.UnifiedClient.Services.Models.Call.SpotlightedImage GetSpotlightedImageForUser(System.String userid);
        /// <summary>
        /// Reports its outcome as a bool. guestToken is optional.
        /// </summary>
        System.Threading.Tasks.Task<System.Boolean> StartImageSpotlightAsync(System.String collectionId, System.String imageId, System.String fullurl, System.String driveId, System.String guestToken = "");
        /// <summary>
        /// Stopping is keyed by a spotlight id, not the collection and image pair used to start.
        /// notifyServices defaults to true.
        /// </summary>
        System.Threading.Tasks.Task StopImageSpotlightAsync(System.String spotlightId, System.Boolean notifyServices = true);
    }
    /// <summary>
    /// Holds pan-zoom transformations in a read-only dictionary keyed by string, readable per
    /// stream id, with an event on updates. Notification codes come from
    /// StreamPanZoomNotificationCode.
    /// </summary>
    public interface IStreamPanZoomService : Selrodex.UnifiedClient.Services.IServiceBase<Selrodex.UnifiedClient.Services.Call.StreamPanZoomNotificationCode>, Selrodex.UnifiedClient.Utility.Notification.INotificationRaiser<Selrodex.UnifiedClient.Services.Call.StreamPanZoomNotificationCode, System.Object>
    {
        System.Boolean IsCallContainerReady { get; }
        System.Collections.Generic.IReadOnlyDictionary<System.String, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation> StreamPanZoomTransformations { get; }
        event System.EventHandler<StreamPanZoomTransformationUpdatedEventsArgs> StreamPanZoomTransformationUpdated;
        Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation GetStreamPanZoomTransformation(System.String streamId);
        /// <summary>
        /// Takes only the transformation object; unlike SetPanZoomSharedMapValue, no separate key
        /// is passed.
        /// </summary>
        System.Threading.Tasks.Task SetStreamPanZoomTransformationAsync(Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation streamPanZoomTransformation);
    }
    public interface ITenantService
    {
        /// <summary>
        /// Both calls return a Tenant. The update hands back the resulting tenant instead of
        /// nothing.
        /// </summary>
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.Tenant> GetTenantAsync();
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.Tenant> UpdateTenantAsync(Selrodex.UnifiedClient.Services.Models.TenantRequest request);
    }
    public interface IUsageAnalyticsService : Selrodex.UnifiedClient.Services.IServiceBase, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The configuration arrives as a single string. ClearSessionPendoAsync is its counterpart
        /// for ending a session.
        /// </summary>
        System.Threading.Tasks.Task InitializePendoAsync(System.String pendoConfig);
        System.Threading.Tasks.Task ClearSessionPendoAsync();
    }
    /// <summary>
    /// User lookup, search and favorites. State uses UserServiceState. Every member except
    /// UpdateUserAsync takes a CancellationToken.
    /// </summary>
    public interface IUserService : Selrodex.UnifiedClient.Services.IServiceBase, System.ComponentModel.INotifyPropertyChanged
    {
        Selrodex.UnifiedClient.Services.UserServiceState State { get; }
        /// <summary>
        /// Maps a list of ids of the given ExternalIdType to UseridMappingModel entries in one
        /// batch.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.UseridMappingModel>> GetUserIdsFromExternalIdsAsync(Selrodex.UnifiedClient.Services.ExternalIdType type, System.Collections.Generic.List<System.String> ids, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Accepts external ids and user ids in the same call, as two separate lists.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.UserMappingModel>> GetUsersAsync(System.Collections.Generic.List<System.String> externalIds, System.Collections.Generic.List<System.String> userIds, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Has no Async suffix though it returns Task. tenantId and the token are both optional.
        /// </summary>
        System.Threading.Tasks.Task<System.Int32> GetActiveUserCount(System.String tenantId = "", System.Threading.CancellationToken cancellationToken = default);
        System.Threading.Tasks.Task<System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.UserMappingModel>> LoadFavoritesAsync(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Favorites are added and removed by external id, and each call reports success as a bool.
        /// </summary>
        System.Threading.Tasks.Task<System.Boolean> RemoveFavoritesAsync(System.Collections.Generic.List<System.String> extIds, System.Threading.CancellationToken cancellationToken);
        System.Threading.Tasks.Task<System.Boolean> AddFavoritesAsync(System.Collections.Generic.List<System.String> extIds, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Paged search: page and pageSize choose the slice, orderBy lists sort keys, and the
        /// PaginationResult wraps the page of users.
        /// </summary>
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.PaginationResult<Selrodex.UnifiedClient.Services.Models.UserMappingModel>> SearchAsync(System.String tenantId, System.String searchTerm, System.Collections.Generic.IList<System.String> orderBy, System.Int32 page, System.Int32 pageSize, System.Threading.CancellationToken cancellationToken);
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.UserMappingModel> UpdateUserAsync(Selrodex.UnifiedClient.Services.Models.UserUpdateRequest update);
    }
    public interface IUserSettingsService : Selrodex.UnifiedClient.Services.IServiceBase, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Get-only here. The whole object is replaced through UpdateUserSettingsAsync, while
        /// GetAsync, SetAsync and RemoveAsync work on single keys.
        /// </summary>
        Selrodex.UnifiedClient.Services.Models.UserSettings.UserSettings UserSettings { get; }
        /// <summary>
        /// The caller passes a T value alongside the key, and T is fixed by that argument's type.
        /// </summary>
        System.Threading.Tasks.Task<T> GetAsync<T>(System.String key, T defaultValue);
        System.Threading.Tasks.Task SetAsync<T>(System.String key, T value);
        System.Threading.Tasks.Task RemoveAsync(System.String key);
        System.Threading.Tasks.Task UpdateUserSettingsAsync(Selrodex.UnifiedClient.Services.Models.UserSettings.UserSettings userSettings);
    }
    public interface IVideoService : Selrodex.UnifiedClient.Services.IServiceBase, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves an embed URL string for a drive id. alwaysTryGuestAccess defaults to false.
        /// </summary>
        System.Threading.Tasks.Task<System.String> GetVideoEmbedUrlAsync(System.String driveId, System.Boolean alwaysTryGuestAccess = false);
    }
    public interface IVideoStream
    {
        /// <summary>
        /// ILocalCameraPreview extends this, so a local preview exposes the same DefaultView and
        /// MediaStreamType.
        /// </summary>
        Selrodex.UnifiedClient.Services.IVideoStreamRendererView DefaultView { get; }
        Selrodex.UnifiedClient.Services.Models.Call.MediaStreamType MediaStreamType { get; }
    }
    /// <summary>
    /// Rendering view bound to Blazor elements. SetContainerAsync and ClearContainerAsync both take
    /// an ElementReference, and IsRenderingChanged signals changes to IsRendering.
    /// </summary>
    public interface IVideoStreamRendererView
    {
        System.Boolean IsMirrored { get; }
        System.Boolean IsRendering { get; }
        Selrodex.UnifiedClient.Services.Models.Call.ScalingMode ScalingMode { get; }
        event System.EventHandler<IsRenderingChangedEventArgs> IsRenderingChanged;
        System.Threading.Tasks.Task SetContainerAsync(Microsoft.AspNetCore.Components.ElementReference elementReference);
        System.Threading.Tasks.Task ClearContainerAsync(Microsoft.AspNetCore.Components.ElementReference elementReference);
        System.Threading.Tasks.Task SetScalingModeAsync(Selrodex.UnifiedClient.Services.Models.Call.ScalingMode scalingMode);
    }
    public interface IWorkspaceContentWebProvider
    {
        /// <summary>
        /// A static constant on the interface, read as IWorkspaceContentWebProvider.APIName without
        /// an instance.
        /// </summary>
        public const System.String APIName = "WORKSPACE_REST_API";
        /// <summary>
        /// Each search takes its token as an argument rather than holding one, along with paging
        /// values and a CancellationToken.
        /// </summary>
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.SearchResults.SearchResults<Selrodex.UnifiedClient.Services.Models.Content.ContentSearchResult>> SearchCallsAsync(System.String searchTerm, System.Int32 page, System.Int32 pageSize, System.String token, System.Threading.CancellationToken cancellationToken);
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.SearchResults.SearchResults<Selrodex.UnifiedClient.Services.Models.Content.ContentSearchResult>> SearchFilesAsync(System.String searchTerm, System.Int32 page, System.Int32 pageSize, System.String token, System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Returns the thumbnail as raw bytes.
        /// </summary>
        System.Threading.Tasks.Task<System.Byte[]> GetThumbnailAsync(System.String doc, System.String token, System.Threading.CancellationToken cancellationToken);
    }
    public enum IdaChatServiceState
    {
        Idle = 0,
        Sending = 1,
    }
    /// <summary>
    /// Not marked [Flags]: All is an ordinary member. Microsoft | Selrodex evaluates to 3, the same
    /// as All, so OR-combining members cannot be told apart from All.
    /// </summary>
    public enum IdentityType
    {
        Flow = 0,
        Microsoft = 1,
        Selrodex = 2,
        All = 3,
        Unknown = 4,
    }
    public enum ImageCacheNotificationCode
    {
        ErrorRetrievingImageBytes = 0,
        ErrorClearingImageReference = 1,
        ErrorUpdatingImageReference = 2,
    }
    public enum ImageNotificationCode
    {
        Success = 0,
        InitializationError = 1,
        GraphNotEnabled = 2,
        ErrorGettingImage = 3,
    }
    /// <summary>
    /// Numbers differ from VideoProviderResultCode: NotFound is 3 here but 2 there. Casting one
    /// enum to the other by value would turn NotFound into a different member.
    /// </summary>
    public enum ImageProviderResultCode
    {
        Success = 0,
        BadRequest = 1,
        AccessDenied = 2,
        NotFound = 3,
        UnknownError = 4,
    }
    public enum ImageServiceState
    {
        Idle = 0,
        Initializing = 1,
        GettingImage = 2,
    }
    /// <summary>
    /// ISpotlightImageService's code type. CallHasNoContainer also exists in
    /// StreamPanZoomNotificationCode with value 0, but the two are unrelated types.
    /// </summary>
    public enum SpotlightImageNotificationCode
    {
        CallHasNoContainer = 0,
        ImageLoaded = 1,
        ImageLoadFailed = 2,
    }
    /// <summary>
    /// UserService's State type.
    /// </summary>
    public enum UserServiceState
    {
        Idle = 0,
        Initializing = 1,
    }
    /// <summary>
    /// Has three members, against ImageProviderResultCode's five. No AccessDenied or UnknownError
    /// here.
    /// </summary>
    public enum VideoProviderResultCode
    {
        Success = 0,
        BadRequest = 1,
        NotFound = 2,
    }
}
namespace Selrodex.UnifiedClient.Services.Call
{
    /// <summary>
    /// The item arrives as a JSON string together with its set, user and item guid, matching the
    /// three-level addressing of the shared map.
    /// </summary>
    public delegate void AddAnnotationItemDelegate(System.String setId, System.String userId, System.String itemguid, System.String jsonitem);
    public delegate void AddAnnotationSetDelegate(System.String setId);
    public delegate void AddAnnotationUserDelegate(System.String setId, System.String userId);
    public delegate void AddSpotlightImageDelegate(System.String imageKey, System.String spotlightImageUrl);
    /// <summary>
    /// Carries the whole settings dictionary, the same shape UpdateCallSettings sends.
    /// </summary>
    public delegate void CallSettingsUpdatedDelegate(System.Collections.Generic.Dictionary<System.String, System.String> callSettings);
    public delegate void ClearAnnotationSetDelegate(System.String setId);
    public delegate void ClearAnnotationUserDelegate(System.String setId, System.String userid);
    /// <summary>
    /// Passes only a DateTime, paired with SetCollectionUpdatedTimeAsync and
    /// GetCollectionUpdatedTimeAsync.
    /// </summary>
    public delegate void CollectionUpdatedDelegate(System.DateTime lastUpdated);
    /// <summary>
    /// Counterpart to ISharedMapContainer that delivers changes through delegates registered once
    /// per feature instead of events. Only pan-zoom has an unregister method.
    /// </summary>
    public interface ICallSharedMapContainer
    {
        System.Boolean IsPanZoomAvailable { get; }
        System.Threading.Tasks.Task DisconnectAsync();
        /// <summary>
        /// Registers all seven annotation delegates in one call, together with libreUserId. Set
        /// add, remove and clear, user add and clear, and item add and remove are wired together.
        /// </summary>
        void RegisterAnnotationCallbacks(System.String libreUserId, Selrodex.UnifiedClient.Services.Call.AddAnnotationSetDelegate addAnnoSet, Selrodex.UnifiedClient.Services.Call.RemoveAnnotationSetDelegate removeAnnoSet, Selrodex.UnifiedClient.Services.Call.ClearAnnotationSetDelegate clearAnnotationSet, Selrodex.UnifiedClient.Services.Call.AddAnnotationUserDelegate addAnnoUser, Selrodex.UnifiedClient.Services.Call.AddAnnotationItemDelegate addAnnoItem, Selrodex.UnifiedClient.Services.Call.RemoveAnnotationItemDelegate removeAnnoItem, Selrodex.UnifiedClient.Services.Call.ClearAnnotationUserDelegate clearAnnotation);
        System.Threading.Tasks.Task AddAnnotationLocalSetAsync(System.String setid);
        System.Threading.Tasks.Task RemoveAnnotationSetLocalAsync(System.String setid);
        /// <summary>
        /// Name as declared, AddlAnnotationUserLocalAsync. Callers must use this exact spelling.
        /// </summary>
        System.Threading.Tasks.Task AddlAnnotationUserLocalAsync(System.String setid, System.String userId);
        /// <summary>
        /// Takes no callback. The delivery paths this contract declares are the delegates from
        /// RegisterAnnotationCallbacks.
        /// </summary>
        System.Threading.Tasks.Task LoadAnnotationForExistingCallAsync();
        System.Threading.Tasks.Task AddAnnotationItemForUserAsync(System.String setid, System.String userId, System.String key, System.String jsonitem);
        System.Threading.Tasks.Task RemoveAnnotationItemForUserAsync(System.String setid, System.String userId, System.String key);
        System.Threading.Tasks.Task ClearAnnotationSetLocalAsync(System.String setid);
        void RegisterSpotlightImageCallbacks(Selrodex.UnifiedClient.Services.Call.AddSpotlightImageDelegate addSpotlightImageCallback, Selrodex.UnifiedClient.Services.Call.RemoveSpotlightImageDelegate removeSpotlightImageCallback);
        /// <summary>
        /// Here the spotlight value is a URL string, whereas
        /// ISharedMapContainer.AddSpotlightImageAsync takes JSON. Neither this nor
        /// RemoveSpotlightImage has an Async suffix, yet both return Task.
        /// </summary>
        System.Threading.Tasks.Task AddSpotlightImage(System.String imageKey, System.String spotlightImageUrl);
        System.Threading.Tasks.Task RemoveSpotlightImage(System.String imageKey);
        System.Threading.Tasks.Task LoadSpotlightedImagesForExistingCallAsync();
        void RegisterCallSettingsCallback(Selrodex.UnifiedClient.Services.Call.CallSettingsUpdatedDelegate callSettingsUpdatedCallback);
        System.Threading.Tasks.Task LoadCallSettingsForExistingCallAsync();
        /// <summary>
        /// Sends the whole dictionary, the same shape CallSettingsUpdatedDelegate receives.
        /// </summary>
        System.Threading.Tasks.Task UpdateCallSettings(System.Collections.Generic.Dictionary<System.String, System.String> callSettings);
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<System.String, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation>> GetAllPanZoomTransformationsAsync();
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation> GetPanZoomTransformationAsync(System.String key);
        System.Threading.Tasks.Task SetPanZoomTransformationAsync(System.String key, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation streamPanZoomTransformation);
        void RegisterPanZoomTransformationUpdatedCallback(Selrodex.UnifiedClient.Services.Call.PanZoomTransformationUpdatedDelegate panZoomTransformationUpdatedCallback);
        /// <summary>
        /// Takes no argument, so it cannot name which callback to drop.
        /// </summary>
        void UnregisterPanZoomTransformationUpdatedCallback();
        void RegisterCollectionUpdatedCallback(Selrodex.UnifiedClient.Services.Call.CollectionUpdatedDelegate collectionUpdatedCallback);
        System.Threading.Tasks.Task SetCollectionUpdatedTimeAsync(System.DateTime lastUpdated);
        /// <summary>
        /// The result is nullable, so callers must handle the case where no time comes back.
        /// </summary>
        System.Threading.Tasks.Task<System.Nullable<System.DateTime>> GetCollectionUpdatedTimeAsync();
    }
    public interface IDeviceManagerService : Selrodex.UnifiedClient.Services.IServiceBase<DeviceManagerNotificationCode>, Selrodex.UnifiedClient.Utility.Notification.INotificationRaiser<DeviceManagerNotificationCode, System.Object>
    {
        /// <summary>
        /// Device selection service. Its notification codes come from
        /// DeviceManagerNotificationCode.
        /// </summary>
        System.Boolean IsSpeakerSelectionAvailable { get; }
        System.Boolean CanToggleFrontBackCamera { get; }
        System.Boolean IsFrontCameraSelected { get; }
        System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> Microphones { get; }
        System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> Speakers { get; }
        /// <summary>
        /// Nullable&lt;T&gt; requires a value type, so AudioDeviceInfo and VideoDeviceInfo are
        /// structs. Null here means no device selected.
        /// </summary>
        System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> SelectedMicrophone { get; }
        System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> SelectedSpeaker { get; }
        /// <summary>
        /// Returns an unnamed (bool, bool) tuple, read as Item1 and Item2. The order follows the
        /// audio and video parameters.
        /// </summary>
        System.Threading.Tasks.Task<System.ValueTuple<System.Boolean, System.Boolean>> AskDevicePermissionsAsync(System.Boolean audio, System.Boolean video);
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.Call.ILocalCameraPreview> CreateLocalCameraPreviewAsync(Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo camera);
        /// <summary>
        /// force defaults to false.
        /// </summary>
        System.Threading.Tasks.Task<System.Collections.Generic.List<Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo>> GetCamerasAsync(System.Boolean force = false);
        System.Threading.Tasks.Task<System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo>> GetSelectedCameraAsync();
        System.Threading.Tasks.Task ToggleFrontBackCameraAsync();
        /// <summary>
        /// Each Select method accepts a nullable device, so null can be passed.
        /// </summary>
        System.Threading.Tasks.Task SelectCameraAsync(System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo> cameraDevice);
        System.Threading.Tasks.Task SelectMicrophoneAsync(System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> microphoneDevice);
        System.Threading.Tasks.Task SelectSpeakerAsync(System.Nullable<Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo> speakerDevice);
        /// <summary>
        /// Takes the ICallClient from Selrodex.CommunicationsApi.ACS.RazorLib.
        /// </summary>
        System.Threading.Tasks.Task InitializeCallClientAsync(Selrodex.CommunicationsApi.ACS.RazorLib.ICallClient acsCallClient);
    }
    public interface ILocalCameraPreview : Selrodex.UnifiedClient.Services.IVideoStream
    {
        System.Threading.Tasks.Task SwitchSourceAsync(Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo videoDeviceInfo);
        /// <summary>
        /// Preview lifecycle: SwitchSourceAsync swaps the camera in place, and CloseAsync ends the
        /// preview.
        /// </summary>
        System.Threading.Tasks.Task CloseAsync();
    }
    public delegate void PanZoomTransformationUpdatedDelegate(System.String key, Selrodex.UnifiedClient.Services.Models.Call.StreamPanZoomTransformation streamPanZoomTransformation);
    public delegate void RemoveAnnotationItemDelegate(System.String setId, System.String userid, System.String itemguid);
    public delegate void RemoveAnnotationSetDelegate(System.String setId);
    public delegate void RemoveSpotlightImageDelegate(System.String imageKey);
    /// <summary>
    /// StreamPanZoomService's code type.
    /// </summary>
    public enum StreamPanZoomNotificationCode
    {
        CallHasNoContainer = 0,
        PanZoomFeatureUnavailable = 1,
    }
}
namespace Selrodex.UnifiedClient.Services.MediaRecorder
{
    /// <summary>
    /// Extends IAsyncDisposable, so holders release it with DisposeAsync or await using.
    /// RecordingRequestStateChanged is a plain EventHandler with no payload, so listeners read
    /// RequestState after it fires.
    /// </summary>
    public interface IMediaRecorder : System.IAsyncDisposable
    {
        /// <summary>
        /// StartAsync's default repeats the literal 500 rather than referring to this constant.
        /// Changing one does not change the other.
        /// </summary>
        public const System.Int32 DefaultTimesliceMs = 500;
        System.Boolean IsRecordingActive { get; }
        Selrodex.UnifiedClient.Services.MediaRecorder.MediaRecorderRequestState RequestState { get; }
        event System.EventHandler<IsRecordingActiveChangedEventArgs> IsRecordingActiveChanged;
        event System.EventHandler RecordingRequestStateChanged;
        event System.EventHandler<RecordingBlobAvailableEventArgs> RecordingBlobAvailable;
        /// <summary>
        /// Returns a string and takes the timeslice in milliseconds.
        /// </summary>
        System.Threading.Tasks.Task<System.String> StartAsync(System.Int32 timesliceMs = 500);
        System.Threading.Tasks.Task StopAsync();
    }
    public interface IMediaRecorderService
    {
        /// <summary>
        /// Wraps a JavaScript media stream reference. The recorder it returns is IAsyncDisposable,
        /// so the caller that receives it must dispose it.
        /// </summary>
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.MediaRecorder.IMediaRecorder> CreateMediaRecorderAsync(Microsoft.JSInterop.IJSObjectReference jsMediaStream);
    }
    /// <summary>
    /// Recording blob lifecycle keyed by recordingId: start, store each blob URL, then end.
    /// serverCallId is optional on start.
    /// </summary>
    public interface IRecordingBlobManagementService : Selrodex.UnifiedClient.Services.IServiceBase<RecordingBlobManagementNotificationCode>, Selrodex.UnifiedClient.Utility.Notification.INotificationRaiser<RecordingBlobManagementNotificationCode, System.Object>
    {
        System.Threading.Tasks.Task StartRecordingBlobStorageAsync(System.String recordingId, System.String knowledgeCollectionId, System.String serverCallId = "");
        System.Threading.Tasks.Task StoreRecordingBlobAsync(System.String recordingId, System.String recordingBlobUrl);
        System.Threading.Tasks.Task EndRecordingBlobStorageAsync(System.String recordingId);
    }
    public interface IRecordingBlobObjectStoreService : Selrodex.UnifiedClient.Services.IServiceBase<RecordingBlobObjectStoreNotificationCode>, Selrodex.UnifiedClient.Utility.Notification.INotificationRaiser<RecordingBlobObjectStoreNotificationCode, System.Object>
    {
        System.Threading.Tasks.Task AddRecordingBlobToObjectStoreAsync(System.String recordingId, System.String recordingBlobUrl);
        System.Threading.Tasks.Task DeleteAllRecordingBlobsByRecordingIdAsync(System.String recordingId);
        /// <summary>
        /// Total size is an Int64. An Int32 would top out at 2,147,483,647 bytes, about 2 GiB,
        /// which a long recording's blobs could exceed.
        /// </summary>
        System.Threading.Tasks.Task<System.Int64> GetRecordingTotalSizeAsync(System.String recordingId);
        /// <summary>
        /// Returns a RecordingBlobObjectStoreEnumerable, a type from the Services namespace.
        /// </summary>
        System.Threading.Tasks.Task<Selrodex.UnifiedClient.Services.RecordingBlobObjectStoreEnumerable> GetRecordingBlobObjectStoreEnumerableAsync(System.String recordingId);
    }
    /// <summary>
    /// Tracks pending start and stop requests, separate from the IsRecordingActive flag.
    /// </summary>
    public enum MediaRecorderRequestState
    {
        Idle = 0,
        StartRequested = 1,
        StopRequested = 2,
    }
    /// <summary>
    /// No access modifier, so this top-level enum is internal to its assembly. Its three members
    /// share names with the three methods of IRecordingBlobManagementService.
    /// </summary>
    enum RecordingBlobRequestType
    {
        StartRecordingBlobStorage = 0,
        StoreRecordingBlob = 1,
        EndRecordingBlobStorage = 2,
    }
}
namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum AcsTokenMessageType
    {
        TokenAvailable = 0,
        TokenRevoked = 1,
    }
    public enum AppConfigurationMessageType
    {
        Configured = 0,
        Reset = 1,
        Update = 2,
    }
    public enum CVAnalysisMessageType
    {
        Available = 0,
        ImageItemCreated = 1,
        Cleared = 2,
    }
    public enum CalendarMessageType
    {
        CalendarLoaded = 0,
        CalendarUnloaded = 1,
    }
    /// <summary>
    /// CreateFailure and CreateFailureRetrying are separate members, so listeners can tell a final
    /// failure from one followed by another attempt.
    /// </summary>
    public enum CallContainerMessageType
    {
        Connect = 0,
        Disconnect = 1,
        CreateFailure = 2,
        CreateFailureRetrying = 3,
    }
    public enum CallMessageType
    {
        StateChanged = 0,
        RemoteParticipantStateChanged = 1,
    }
    public enum CallServiceMessageType
    {
        /// <summary>
        /// Service-level messages, kept apart from CallMessageType's call and participant state
        /// changes.
        /// </summary>
        ReadyForUse = 0,
        SpotlightStopped = 1,
        ScreenShareStopped = 2,
    }
    public enum CallTranscriptServiceMessageType
    {
        /// <summary>
        /// SummaryUpdated pairs with UpdateSummaryFailed for the failure case.
        /// </summary>
        SummaryUpdated = 0,
        UpdateSummaryFailed = 1,
    }
}
