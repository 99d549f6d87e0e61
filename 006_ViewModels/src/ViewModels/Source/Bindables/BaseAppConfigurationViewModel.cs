/*
 * Edits the app configuration for an organization and its groups, and keeps that data in step with
 * the configuration, document-source, user-management and auth services. The constructor
 * subscribes to service property changes and notifications. HandleOrganizationSettingsChanged then
 * rebuilds a baseline copy (_originalSettings) and an editable copy (OrganizationSettings)
 * whenever the service's settings change. UpdateSettingsAsync copies the edits for one category
 * back into the baseline through CopySettingsAsync, maps the baseline to the service model and
 * sends it. Which objects are copied, and which categories may take part, come from virtual hooks
 * that return nothing in this base, so a derived view model supplies them.
 */
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class BaseAppConfigurationViewModel : ViewModelBase<AppConfigurationNotificationCodeDM>, IDisposable, IBaseAppConfigurationViewModel
    {
        #region Properties
        /// <summary>
        /// Mirrors the configuration service's IsAppReadAllEnabled, seeded in the constructor and
        /// refreshed by a change callback.
        /// </summary>
        [ObservableProperty]
        private bool _isAppReadAllEnabled;

        /// <summary>
        /// True only when the signed-in user is a tenant super administrator; false while no user
        /// is signed in.
        /// </summary>
        [ObservableProperty]
        private bool _isSuperAdmin;

        protected readonly IAuthService _authService;
        protected readonly IAppConfigurationService _appConfigurationService;
        protected readonly IIdaDocumentSourceService _idaDocumentSourceService;
        /// <summary>
        /// Private, unlike the other services, because only the constructor and Dispose use it, to
        /// add and remove its notification handler.
        /// </summary>
        private readonly IUserManagementService _userManagementService;
        protected readonly IGraphDriveWebProvider _graphDriveWebProvider;
        protected readonly IMapper _mapper;
        protected readonly ILogger _logger;

        /// <summary>
        /// Guards Dispose(bool) so the handlers are removed only once, even if Dispose is called
        /// repeatedly.
        /// </summary>
        private bool _disposed = false;
        #endregion

        public BaseAppConfigurationViewModel(
            IAuthService authService,
            IAppConfigurationService appConfigurationService,
            IIdaDocumentSourceService idaDocumentSourceService,
            IUserManagementService userManagementService,
            IGraphDriveWebProvider graphDriveWebProvider,
            IMapper mapper,
            ILogger<BaseAppConfigurationViewModel> logger)
        {
            _authService = authService;
            _appConfigurationService = appConfigurationService;
            _idaDocumentSourceService = idaDocumentSourceService;
            _userManagementService = userManagementService;
            _graphDriveWebProvider = graphDriveWebProvider;
            _mapper = mapper;
            _logger = logger;
            // Each service change is routed to a handler that rebuilds the matching view-model
            // state. These callbacks and the binding below are registered here, but Dispose does
            // not remove them.
            _appConfigurationService.RegisterPropertyChangedCallback(s => s.OrganizationSettings, HandleOrganizationSettingsChanged);
            _idaDocumentSourceService.RegisterPropertyChangedCallback(s => s.EffectiveSources, HandleIdaDocumentSourceSettingsChanged);
            _idaDocumentSourceService.NotificationRaised += IdaDocumentConfigurationService_NotificationRaised;
            _appConfigurationService.NotificationRaised += AppConfigurationService_NotificationRaised;
            userManagementService.NotificationRaised += UserManagement_NotificationRaised;
            // The callback covers later changes, and the assignment on the next line seeds the
            // current value, because registering a callback does not fire it for the state that
            // already exists.
            _appConfigurationService.RegisterPropertyChangedCallback(s => s.IsAppReadAllEnabled, () => IsAppReadAllEnabled = _appConfigurationService.IsAppReadAllEnabled);
            IsAppReadAllEnabled = _appConfigurationService.IsAppReadAllEnabled;
            // A null user or a null flag both collapse to false, so IsSuperAdmin is never left
            // unset.
            _authService.RegisterPropertyChangedCallback(s => s.User, () => IsSuperAdmin = _authService.User?.IsTenantSuperAdministrator ?? false);
            IsSuperAdmin = _authService.User?.IsTenantSuperAdministrator ?? false;
            // A one-way binding, so ActiveUserCount follows the service value and edits in the
            // view model are not pushed back.
            this.Bind(vm => vm.ActiveUserCount, _appConfigurationService, s => s.ActiveUserCount, BindingMode.OneWay);
        }

        #region Observable Properties
        /// <summary>
        /// Baseline snapshot of the organization settings. UpdateSettingsAsync maps it to
        /// RemoteAppSettings and sends it, so edits reach the server only after CopySettingsAsync
        /// has written them in here.
        /// </summary>
        protected RemoteAppSettingsDM _originalSettings = new();

        [ObservableProperty]
        private RemoteAppSettingsDM _organizationSettings = new();

        [ObservableProperty]
        private List<IBaseIdaDocumentSourceDM> _idaDocumentSourceSettings = new List<IBaseIdaDocumentSourceDM>();

        [ObservableProperty]
        private HomePageCustomizationSettingsDM _homePageCustomizationSettings = new HomePageCustomizationSettingsDM();

        [ObservableProperty]
        private CustomMessagesSettingsDM _customMessagesSettings = new CustomMessagesSettingsDM();

        /// <summary>
        /// Rebuilt from JSON against the current IdaDocumentSourceSettings, so entries are resolved
        /// only against sources that have already been loaded.
        /// </summary>
        [ObservableProperty]
        private SelectedIdaDocumentSourcesDM _selectedIdaDocumentSources = new();

        [ObservableProperty]
        private int _activeUserCount;
        #endregion

        /// <summary>
        /// Both retrieval failure and the missing organization settings raise the same error, so
        /// the user sees one message. Any other code, or null args, falls through without a
        /// notification.
        /// </summary>
        private void AppConfigurationService_NotificationRaised(NotificationArgs<AppConfigurationNotificationCode, object?>? args)
        {
            switch (args?.Code)
            {
                case AppConfigurationNotificationCode.RemoteAppSettingsRetrievalFailed:
                case AppConfigurationNotificationCode.OrganizationRemoteAppSettingsNotFound:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.RemoteAppSettingsRetrievalFailed, Strings.FailedToRetrieveApplicationSettings);
                    break;
            }
        }
        /// <summary>
        /// Only SearchError is surfaced; other user-management codes are ignored here.
        /// </summary>
        private void UserManagement_NotificationRaised(NotificationArgs<UserManagementNotificationCode, object?>? args)
        {
            switch (args?.Code)
            {
                case UserManagementNotificationCode.SearchError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.UserManagementError, Strings.FailedToSearchUsers);
                    break;
            }
        }

        /// <summary>
        /// Each failed document-source operation (load, delete, update, create, index) shares one
        /// view-model error code but shows its own localized message.
        /// </summary>
        private void IdaDocumentConfigurationService_NotificationRaised(NotificationArgs<IdaDocumentSourceServiceNotificationCode, object?>? args)
        {
            switch (args?.Code)
            {
                case IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceLoadError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.IdaDocumentSourceError, Strings.FailedToLoadIdaDocumentSource);
                    break;
                case IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceDeleteError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.IdaDocumentSourceError, Strings.FailedToDeleteIdaDocumentSource);
                    break;
                case IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceUpdateError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.IdaDocumentSourceError, Strings.FailedToUpdateIdaDocumentSource);
                    break;
                case IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceCreateError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.IdaDocumentSourceError, Strings.FailedToCreateIdaDocumentSource);
                    break;
                case IdaDocumentSourceServiceNotificationCode.IdaDocumentSourceIndexError:
                    NotificationHelper.RaiseError(AppConfigurationNotificationCodeDM.IdaDocumentSourceError, Strings.FailedToIndexIdaDocumentSource);
                    break;
            }
        }

        #region IDisposable Implementation
        /// <summary>
        /// Standard dispose pattern: release managed subscriptions, then skip finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region IBaseAppConfigurationViewModel Implementation
        /// <summary>
        /// Returns false without doing anything if another operation already holds IsBusy.
        /// Otherwise it returns whether the drive ID resolved (for Collections) and whether the
        /// service accepted the update.
        /// </summary>
        public async Task<bool> UpdateSettingsAsync(SettingsCategoriesDM category)
        {
            if (IsBusy) { return false; }
            IsBusy = true;

            // NOTE: Defaults to `true` because we optionally update the KC Drive ID, which might not necessarily be included in the dest settings.
            var appliedSettings = true;
            try
            {
                var knowledgeCaptureDriveId = string.Empty;
                // For Collections, the drive URL the user typed must first be resolved to a drive
                // ID. For example, an absolute URL that resolves to "abc" gives (true, "abc"),
                // while a URL that does not resolve gives (false, "") and nothing is saved.
                if (category == SettingsCategoriesDM.Collections)
                {
                    (appliedSettings, knowledgeCaptureDriveId) = await GetUpdatedKCDriveIdAsync(OrganizationSettings.KnowledgeCaptureDriveUrl?.EffectiveValue);
                }
                if (appliedSettings)
                {
                    // Copies this category's edits into _originalSettings before mapping. Without
                    // this step the service would receive the unedited baseline.
                    await CopySettingsAsync(category, true);
                    var mappedSettings = _mapper.Map<RemoteAppSettings>(_originalSettings);

                    if (category == SettingsCategoriesDM.Collections)
                    {
                        // Overrides the mapped drive ID with the value just resolved. When the URL
                        // was empty, the resolver returns (true, ""), so an empty ID is sent.
                        mappedSettings.KnowledgeCaptureDriveId = new EffectiveAppSetting<string>
                        {
                            Key = "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId",
                            EffectiveValue = knowledgeCaptureDriveId
                        };
                    }
                    // The service result replaces the earlier true, so the method reports the
                    // outcome of the server update.
                    appliedSettings = await _appConfigurationService.UpdateRemoteAppSettings(mappedSettings);
                }
            }
            finally
            {
                // Runs in finally so a thrown mapping or service error still releases the busy
                // flag.
                IsBusy = false;
            }
            return appliedSettings;
        }
        public virtual void ChangeSettingAppliedToGroupSettings(string key, SettingsCategoriesDM category, bool applied)
        {
            // This method must be override by the child class to implement the specific logic for each app configuration view model.
        }
        /// <summary>
        /// Base behavior delegates visibility entirely to the configuration service; derived view
        /// models may narrow it.
        /// </summary>
        public virtual async Task<bool> IsSettingVisibleAsync(string key)
        {
            return await _appConfigurationService.IsSettingVisibleAsync(key);
        }
        #endregion
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set even when disposing is false, so a later Dispose(true) will not
            // unsubscribe.
            if (!_disposed)
            {
                if (disposing)
                {
                    _idaDocumentSourceService.NotificationRaised -= IdaDocumentConfigurationService_NotificationRaised;
                    _appConfigurationService.NotificationRaised -= AppConfigurationService_NotificationRaised;
                    _userManagementService.NotificationRaised -= UserManagement_NotificationRaised;
                }
                _disposed = true;
            }
        }
        /// <summary>
        /// Hook returning (destination, source) for a category and direction. The base returns
        /// (null, null), which makes CopySettingsAsync do nothing and return null.
        /// </summary>
        protected virtual (RemoteAppSettingsDM?, RemoteAppSettingsDM?) GetDstAndSrcAppSettings(SettingsCategoriesDM category, bool toOriginal)
        {
            return (null, null);
        }
        protected virtual HomePageCustomizationSettingsDM? GetHomePageCustomizationSettings()
        {
            return null;
        }
        protected virtual SelectedIdaDocumentSourcesDM? GetSelectedIdaDocumentSources()
        {
            return null;
        }
        /// <summary>
        /// Decides whether the copy for the given category also covers the target category. The
        /// base returns false, so nothing is copied.
        /// </summary>
        protected virtual Task<bool> CanCopySettingAsync(SettingsCategoriesDM givenCategory, SettingsCategoriesDM targetCategory)
        {
            return Task.FromResult(false);
        }
        /// <summary>
        /// Copies settings between the two objects the hook returns, one category group at a time.
        /// When toOriginal is true, the JSON-backed settings are built from the view-model objects;
        /// when false, the JSON is parsed back into the observable properties. Returns the
        /// destination only when the category is OrganizationSettings, and null otherwise.
        /// </summary>
        protected async Task<RemoteAppSettingsDM?> CopySettingsAsync(SettingsCategoriesDM category, bool toOriginal)
        {
            var (destAppSettings, srcAppSettings) = GetDstAndSrcAppSettings(category, toOriginal);
            if (destAppSettings != null && srcAppSettings != null)
            {
                // Each target category is checked in turn, one awaited call after another, before
                // any copying starts, so every branch below sees the same set of decisions.
                var copyToHomePage = await CanCopySettingAsync(category, SettingsCategoriesDM.Homepage);
                var copyToPermissions = await CanCopySettingAsync(category, SettingsCategoriesDM.Permissions);
                var copyToIda = await CanCopySettingAsync(category, SettingsCategoriesDM.Ida);
                var copyToCollections = await CanCopySettingAsync(category, SettingsCategoriesDM.Collections);
                var copyToReports = await CanCopySettingAsync(category, SettingsCategoriesDM.Reports);
                var copyToCalls = await CanCopySettingAsync(category, SettingsCategoriesDM.Calls);
                var copyToCustomMessages = await CanCopySettingAsync(category, SettingsCategoriesDM.CustomMessages);
                var copyToLicenses = await CanCopySettingAsync(category, SettingsCategoriesDM.Licenses);

                if (copyToHomePage)
                {
                    var homePageCustomizationSettings = GetHomePageCustomizationSettings();
                    if (toOriginal)
                    {
                        // The existing destination JSON, or an empty string, is handed to ToJson
                        // along with the new settings. The GroupId of the existing entry is kept,
                        // and becomes empty when there was none.
                        destAppSettings.HomepageCustomizationJson = homePageCustomizationSettings == null ? null : new EffectiveAppSettingDM<string>
                        {
                            EffectiveValue = HomePageCustomizationSettingsDM.ToJson(homePageCustomizationSettings, destAppSettings.HomepageCustomizationJson?.EffectiveValue ?? string.Empty),
                            GroupId = destAppSettings.HomepageCustomizationJson?.GroupId ?? string.Empty
                        };
                    }
                    else
                    {
                        HomePageCustomizationSettings = HomePageCustomizationSettingsDM.FromJson(srcAppSettings.HomepageCustomizationJson?.EffectiveValue);
                    }
                }
                if (copyToPermissions)
                {
                    // These assignments copy references to the setting objects, so the destination
                    // and source share those entries afterwards.
                    destAppSettings.MeetingInviteOnly = srcAppSettings.MeetingInviteOnly;
                    destAppSettings.MeetingGuestsAllowed = srcAppSettings.MeetingGuestsAllowed;
                    destAppSettings.DirectorySearchEnabled = srcAppSettings.DirectorySearchEnabled;
                }
                if (copyToIda)
                {
                    destAppSettings.IdaUseChatEnabled = srcAppSettings.IdaUseChatEnabled;
                    destAppSettings.IdaUseCallEnabled = srcAppSettings.IdaUseCallEnabled;
                    destAppSettings.IdaUseCollectionEnabled = srcAppSettings.IdaUseCollectionEnabled;
                    destAppSettings.IdaUseImageEnabled = srcAppSettings.IdaUseImageEnabled;
                    destAppSettings.IdaUseDocumentEnabled = srcAppSettings.IdaUseDocumentEnabled;
                    var selectedIdaDocumentSources = GetSelectedIdaDocumentSources();
                    if (toOriginal)
                    {
                        // The selection is cleared to null when there is no selection, or when
                        // documents are explicitly disabled on the destination. It is also cleared
                        // when the destination leaves that flag unset and the organization value
                        // is false or missing. For example, destination flag null with
                        // organization true means the selection is serialized.
                        destAppSettings.IdaSelectedDocumentSourcesJson = selectedIdaDocumentSources == null ||
                            (destAppSettings.IdaUseDocumentEnabled != null && !destAppSettings.IdaUseDocumentEnabled.EffectiveValue) ||
                            (destAppSettings.IdaUseDocumentEnabled == null && !(OrganizationSettings.IdaUseDocumentEnabled?.EffectiveValue ?? false)) ? null : new EffectiveAppSettingDM<string>
                        {
                            EffectiveValue = SelectedIdaDocumentSourcesDM.ToJson(selectedIdaDocumentSources),
                            GroupId = destAppSettings.IdaSelectedDocumentSourcesJson?.GroupId ?? string.Empty
                        };
                    }
                    else
                    {
                        SelectedIdaDocumentSources = SelectedIdaDocumentSourcesDM.FromJson(srcAppSettings.IdaSelectedDocumentSourcesJson?.EffectiveValue, IdaDocumentSourceSettings);
                    }
                    // Going back into the view model re-runs the source refresh. It is async void,
                    // so this call does not wait for it to finish.
                    if (!toOriginal)
                    {
                        HandleIdaDocumentSourceSettingsChanged();
                    }
                }
                if (copyToCollections)
                {
                    destAppSettings.CollectionsTerm = srcAppSettings.CollectionsTerm;
                    // The URL is copied, not the drive ID. UpdateSettingsAsync resolves the ID
                    // separately when the category is Collections.
                    destAppSettings.KnowledgeCaptureDriveUrl = srcAppSettings.KnowledgeCaptureDriveUrl;
                    destAppSettings.AutoTagImages = srcAppSettings.AutoTagImages;
                    destAppSettings.EnableLocationOnImages = srcAppSettings.EnableLocationOnImages;
                    destAppSettings.AllowFlashWhenTakingImages = srcAppSettings.AllowFlashWhenTakingImages;
                    destAppSettings.UseOnlyDelegatedPermissionsForSharePointRead = srcAppSettings.UseOnlyDelegatedPermissionsForSharePointRead;
                    destAppSettings.UseOnlyDelegatedPermissionsForSharePointWrite = srcAppSettings.UseOnlyDelegatedPermissionsForSharePointWrite;
                }
                if (copyToReports)
                {
                    destAppSettings.ReportsIncludeCallNotes = srcAppSettings.ReportsIncludeCallNotes;
                    destAppSettings.ReportsIncludeCallSummary = srcAppSettings.ReportsIncludeCallSummary;
                    destAppSettings.ReportsIncludeImages = srcAppSettings.ReportsIncludeImages;
                }
                if (copyToCalls)
                {
                    destAppSettings.TeamsAdHocCallingEnabled = srcAppSettings.TeamsAdHocCallingEnabled;
                    destAppSettings.VideoClipsEnabled = srcAppSettings.VideoClipsEnabled;
                    destAppSettings.FlashlightEnabled = srcAppSettings.FlashlightEnabled;
                    destAppSettings.TranscriptionEnabled = srcAppSettings.TranscriptionEnabled;
                    destAppSettings.SummarizationEnabled = srcAppSettings.SummarizationEnabled;
                    destAppSettings.ClosedCaptionsEnabled = srcAppSettings.ClosedCaptionsEnabled;
                    destAppSettings.ClosedCaptionsSpokenLanguage = srcAppSettings.ClosedCaptionsSpokenLanguage;
                    destAppSettings.CustomClosedCaptionsEnabled = srcAppSettings.CustomClosedCaptionsEnabled;
                    destAppSettings.EndOfCallNotesEnabled = srcAppSettings.EndOfCallNotesEnabled;
                    destAppSettings.ClosedCaptionsTranslationEnabled = srcAppSettings.ClosedCaptionsTranslationEnabled;
                    destAppSettings.CallRecordingEnabled = srcAppSettings.CallRecordingEnabled;
                    destAppSettings.SelectedMediaProfileName = srcAppSettings.SelectedMediaProfileName;
                    destAppSettings.RemoteParticipantMicrophoneControlEnabled = srcAppSettings.RemoteParticipantMicrophoneControlEnabled;
                    destAppSettings.RemoteParticipantCameraControlEnabled = srcAppSettings.RemoteParticipantCameraControlEnabled;
                    destAppSettings.RemoteParticipantRecordingControlEnabled = srcAppSettings.RemoteParticipantRecordingControlEnabled;
                    destAppSettings.RemoteParticipantFlashlightControlEnabled = srcAppSettings.RemoteParticipantFlashlightControlEnabled;
                    destAppSettings.CustomMediaProfilesSettingsJson = srcAppSettings.CustomMediaProfilesSettingsJson;
                }
                if (copyToCustomMessages)
                {
                    // Unlike the homepage and document-source branches, this reads the
                    // CustomMessagesSettings property directly rather than a hook, so a non-null
                    // JSON entry is always written.
                    if (toOriginal)
                    {
                        destAppSettings.CustomMessagesSettingsJson = new EffectiveAppSettingDM<string>
                        {
                            EffectiveValue = CustomMessagesSettings.ToJson(),
                            GroupId = destAppSettings.CustomMessagesSettingsJson?.GroupId ?? string.Empty
                        };
                    }
                    else
                    {
                        CustomMessagesSettings = CustomMessagesSettingsDM.FromJson(srcAppSettings.CustomMessagesSettingsJson?.EffectiveValue);
                    }
                }
                if (copyToLicenses)
                {
                    destAppSettings.Licenses = srcAppSettings.Licenses;
                }
                // Only the organization-level category returns its destination object to the
                // caller.
                return category == SettingsCategoriesDM.OrganizationSettings ? destAppSettings : null;
            }
            return null;
        }

        /// <summary>
        /// Returns (true, "") for a null or empty URL, so a cleared drive is still allowed to save.
        /// For a non-empty URL the result is true only when it parses as absolute and Graph returns
        /// a non-empty drive ID. A relative URL such as "docs/lib" gives (false, "").
        /// </summary>
        protected async Task<(bool canUpdateSetting, string updatedDriveId)> GetUpdatedKCDriveIdAsync(string updatedDriveUrl)
        {
            var canUpdateSetting = true;
            var updatedDriveId = string.Empty;
            if (!string.IsNullOrEmpty(updatedDriveUrl))
            {
                if (Uri.TryCreate(updatedDriveUrl, UriKind.Absolute, out var uri))
                {
                    updatedDriveId = await _graphDriveWebProvider.GetDriveIdByDocumentLibraryUrlAsync(uri);
                }
                canUpdateSetting = !string.IsNullOrEmpty(updatedDriveId);
            }
            return (canUpdateSetting, updatedDriveId);
        }
        protected void HandleOrganizationSettingsChanged()
        {
            // Does nothing when the service has no settings yet, which leaves the previous copies
            // in place.
            if (_appConfigurationService.OrganizationSettings != null)
            {
                // The service stores a drive ID, but the editors work with its URL, so the URL is
                // derived once here and placed into both copies.
                var knowledgeCaptureDriveUrl = _appConfigurationService.GetKCDriveUrlFromDriveId(_appConfigurationService.OrganizationSettings.KnowledgeCaptureDriveId?.EffectiveValue);
                // Mapping twice yields two separate objects, so edits to OrganizationSettings do
                // not alter the baseline used for saving and comparison.
                _originalSettings = _mapper.Map<RemoteAppSettingsDM>(_appConfigurationService.OrganizationSettings);
                _originalSettings.KnowledgeCaptureDriveUrl = new EffectiveAppSettingDM<string>
                {
                    EffectiveValue = knowledgeCaptureDriveUrl,
                    GroupId = _appConfigurationService.OrganizationSettings.KnowledgeCaptureDriveId?.GroupId ?? string.Empty
                };
                OrganizationSettings = _mapper.Map<RemoteAppSettingsDM>(_appConfigurationService.OrganizationSettings);
                OrganizationSettings.KnowledgeCaptureDriveUrl = new EffectiveAppSettingDM<string>
                {
                    EffectiveValue = knowledgeCaptureDriveUrl,
                    GroupId = _appConfigurationService.OrganizationSettings.KnowledgeCaptureDriveId?.GroupId ?? string.Empty
                };
                // The JSON-backed editors are rebuilt from the baseline so they match what was
                // last loaded.
                HomePageCustomizationSettings = HomePageCustomizationSettingsDM.FromJson(_originalSettings.HomepageCustomizationJson?.EffectiveValue);
                CustomMessagesSettings = CustomMessagesSettingsDM.FromJson(_originalSettings.CustomMessagesSettingsJson?.EffectiveValue);
                SelectedIdaDocumentSources = SelectedIdaDocumentSourcesDM.FromJson(_originalSettings.IdaSelectedDocumentSourcesJson?.EffectiveValue, IdaDocumentSourceSettings);
                // A missing login message is normalized to an empty string so editors bound to it
                // never see null.
                if (CustomMessagesSettings.LoginMessage == null)
                {
                    CustomMessagesSettings.LoginMessage = string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs only for tenant administrators. It is skipped when both the current and incoming
        /// source lists are empty, which avoids a reload and success notice when nothing exists.
        /// The method is async void because it is invoked as a change callback.
        /// </summary>
        private async void HandleIdaDocumentSourceSettingsChanged()
        {
            if (_authService.User?.IsTenantAdministrator == true && (!IdaDocumentSourceSettings.IsNullOrEmpty() || !_idaDocumentSourceService.EffectiveSources.IsNullOrEmpty()))
            {
                // Wraps each service source in its view-model type. Any source that is neither
                // blob nor SharePoint throws ArgumentException and stops the refresh.
                IdaDocumentSourceSettings = _idaDocumentSourceService.EffectiveSources.Select<IdaDocumentSource, IBaseIdaDocumentSourceDM>((x) =>
                {
                    if (x is IdaBlobDocumentSource blobSource)
                    {
                        return new IdaBlobStorageDocumentSourceDM(blobSource);
                    }
                    else if (x is IdaSharePointDocumentSource sharepointSource)
                    {
                        return new IdaSharepointDocumentSourceDM(sharepointSource);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid Ida document source");
                    }
                }).ToList();

                // Remove non existent selected sources
                SelectedIdaDocumentSources.SelectedSources.RemoveWhere(selectedSource => !IdaDocumentSourceSettings.Exists(source => source.Id == selectedSource.Id));
                // Reloads organization and group settings after the source list changes. That may
                // fire the OrganizationSettings callback, which re-parses the selection against
                // the new list.
                await _appConfigurationService.GetOrganizationAndGroupSettingsAsync();
                // The success notice is raised only after the settings reload has completed.
                NotificationHelper.Raise(NotificationSeverity.Success, AppConfigurationNotificationCodeDM.IdaDocumentSourcesUpdated);
            }
        }
    }
}
