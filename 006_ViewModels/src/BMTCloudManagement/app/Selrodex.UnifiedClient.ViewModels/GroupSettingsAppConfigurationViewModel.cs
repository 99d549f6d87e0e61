/*
 * Keeps an editable copy of the per-group app settings held by the app configuration service and
 * writes the edits back to it. HandleGroupsChanged maps the service's Groups into GroupDM objects
 * whenever the service reports a Groups change, and again when ResetGroups is called; during that
 * mapping each stored Knowledge Capture drive ID is turned into a drive URL, and the save path
 * turns it back into an ID. SetSelectedGroup picks the group to edit and parses its JSON-backed
 * settings into typed objects. ChangeSettingAppliedToGroupSettings switches single overrides on or
 * off, and UpdateAppSettingsForSelectedGroupAsync sends the overrides to the service. The methods
 * that write to the service or import from Entra all check and set the shared IsBusy flag.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Models.Camera;
using Selrodex.UnifiedClient.Services.Services;
using Selrodex.UnifiedClient.Services.Services.Graph;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Camera;
using Microsoft.Extensions.Logging;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

namespace Selrodex.UnifiedClient.ViewModels {
    /// <summary>
    /// ViewModel for editing group specific app configuration settings.
    /// </summary>
    public partial class GroupSettingsAppConfigurationViewModel : BaseAppConfigurationViewModel, IGroupSettingsAppConfigurationViewModel {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupSettingsAppConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="authService"> Auth service. </param>
        /// <param name="appConfigurationService"> App configuration service. </param>
        /// <param name="idaDocumentSourceService"> IDA Document Source Service. </param>
        /// <param name="userManagementService"> User management service. </param>
        /// <param name="graphDriveWebProvider"> Provides URL for the Knowledge Capture SharePoint drive. </param>
        /// <param name="mapper"> The automapper interface. </param>
        /// <param name="logger"> The ILogger interface. </param>
        public GroupSettingsAppConfigurationViewModel(IAuthService authService, IAppConfigurationService appConfigurationService, IIdaDocumentSourceService idaDocumentSourceService, IUserManagementService userManagementService, IGraphDriveWebProvider? graphDriveWebProvider, IMapper mapper, ILogger<GroupSettingsAppConfigurationViewModel> logger) : base(authService, appConfigurationService, idaDocumentSourceService, userManagementService, graphDriveWebProvider, mapper, logger) {
            // Registers HandleGroupsChanged against the service's Groups property, so a change
            // there rebuilds the local Groups collection from the service data and replaces any
            // unsaved edits on the GroupDM objects.
            appConfigurationService.RegisterPropertyChangedCallback(s => s.Groups, HandleGroupsChanged);
        }

        /// <summary>
        /// Gets or sets a list of groups.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<GroupDM> _groups = [];

        /// <summary>
        /// Gets or sets the group currently being edited.
        /// </summary>
        [ObservableProperty] private GroupDM? _selectedGroup;

        /// <summary>
        /// Gets the link to the Entra application.
        /// </summary>
        public string EntraAppLink => _appConfigurationService.EntraAppLink;

        /// <summary>
        /// Gets or sets a value indicating whether an import is in progress.
        /// </summary>
        [ObservableProperty] private bool _isImporting;

        /// <summary>
        /// Gets a group Entra link for the specified group ID.
        /// An empty string is returned if the group ID doesn't have a linked Entra group.
        /// </summary>
        /// <param name="groupId"> The group ID. </param>
        /// <returns><inheritdoc/></returns>
        public string GetExternalGroupLink(string groupId) => _appConfigurationService.GetExternalGroupLink(groupId);

        /// <summary>
        /// Sets the selected group.
        /// </summary>
        /// <param name="groupId"> The group ID of the group to select. </param>
        public void SetSelectedGroup(string groupId) {
            // FirstOrDefault gives null when no group has this ID, and the three helpers below
            // then change nothing. SelectedGroup has to be assigned first because each helper
            // reads it.
            SelectedGroup = Groups.FirstOrDefault(g => g.Id == groupId);
            SetHomePageCustomizationSettings();
            SetCustomMessagesSettings();
            SetIdaDocumentSourcesSettings();
        }

        /// <summary>
        /// Sets the homepage customization settings for the SelectedGroup.
        /// </summary>
        private void SetHomePageCustomizationSettings() {
            if (SelectedGroup != null) {
                var homepageCustomizationJson = SelectedGroup.GroupSettings.HomepageCustomizationJson?.EffectiveValue;
                // A missing setting or a null effective value sets HomePageCustomizationSettings
                // to null rather than keeping an earlier parse. Removing the override in
                // ChangeSettingAppliedToGroupSettings therefore also clears the typed object.
                SelectedGroup.HomePageCustomizationSettings = homepageCustomizationJson != null ? HomePageCustomizationSettingsDM.FromJson(homepageCustomizationJson) : null;
            }
        }

        /// <summary>
        /// Sets the custom messages settings for the SelectedGroup.
        /// </summary>
        private void SetCustomMessagesSettings() {
            if (SelectedGroup != null) {
                var customMessagesJson = SelectedGroup.GroupSettings.CustomMessagesSettingsJson?.EffectiveValue;
                // Only SetSelectedGroup calls this helper; none of the cases in
                // ChangeSettingAppliedToGroupSettings refreshes the typed custom messages object.
                SelectedGroup.CustomMessagesSettings = customMessagesJson != null ? CustomMessagesSettingsDM.FromJson(customMessagesJson) : null;
            }
        }

        /// <summary>
        /// Sets the IDA document sources selections for the SelectedGroup.
        /// </summary>
        private void SetIdaDocumentSourcesSettings() {
            if (SelectedGroup != null) {
                var selectedIdaDocumentSourcesJson = SelectedGroup.GroupSettings.IdaSelectedDocumentSourcesJson?.EffectiveValue;
                // The group's own value wins, then the organisation value, then false. For
                // example, a group with no IdaUseDocumentEnabled override in an organisation set
                // to true yields true.
                var idaUseDocumentEnabled = SelectedGroup.GroupSettings.IdaUseDocumentEnabled?.EffectiveValue ??
                                            OrganizationSettings.IdaUseDocumentEnabled?.EffectiveValue ?? false;
                // Sources are parsed only when JSON is present and document use is enabled; with
                // JSON present but document use false, SelectedIdaDocumentSources becomes null.
                // IdaDocumentSourceSettings is passed to the parse together with the JSON.
                SelectedGroup.SelectedIdaDocumentSources = selectedIdaDocumentSourcesJson != null && idaUseDocumentEnabled ? SelectedIdaDocumentSourcesDM.FromJson(selectedIdaDocumentSourcesJson, IdaDocumentSourceSettings) : null;
            }
        }

        /// <summary>
        /// Resets the groups to their original state from the AppConfigurationService.
        /// </summary>
        public void ResetGroups() => HandleGroupsChanged();

        /// <summary>
        /// Updates the group overrides for the selected group at the API level.
        /// </summary>
        /// <returns>
        /// Returns a boolean indicating whether the update succeeded or not.
        /// </returns>
        public async Task<bool> UpdateAppSettingsForSelectedGroupAsync() {
            // Returns false without calling the service while another guarded operation is running
            // or when no group is selected.
            if (IsBusy || SelectedGroup == null) {
                return false;
            }

            var success = true;
            try {
                IsBusy = true;
                var knowledgeCaptureDriveUrl = SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl?.EffectiveValue;
                // On this side the drive setting holds a URL, so it is resolved to a drive ID
                // before anything is copied. A false validity flag skips the save, and the method
                // returns false.
                var (keyDriveUrlValid, knowledgeCaptureDriveId) = await GetUpdatedKCDriveIdAsync(knowledgeCaptureDriveUrl);
                success = keyDriveUrlValid;
                if (success) {
                    // The OrganizationSettings category and true are passed to the base copy
                    // routine. The GetDstAndSrcAppSettings override below pairs a new, empty
                    // RemoteAppSettingsDM destination with the selected group's settings as the
                    // source. A null result ends the save with false, and the finally block still
                    // clears IsBusy.
                    var groupOverrideChanges = await CopySettingsAsync(SettingsCategoriesDM.OrganizationSettings, true);
                    if (groupOverrideChanges == null) {
                        return false;
                    }

                    var remoteGroupOverrideChanges = _mapper.Map<RemoteAppSettings>(groupOverrideChanges);
                    // Needs translation back into drive id
                    if (groupOverrideChanges.KnowledgeCaptureDriveUrl != null) {
                        // When the group overrides the drive, the ID resolved above is sent under
                        // the drive ID key with this group's ID. The service stores the ID, not
                        // the URL that is shown for editing.
                        remoteGroupOverrideChanges.KnowledgeCaptureDriveId = new EffectiveAppSetting<string>() { Key = "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId", EffectiveValue = knowledgeCaptureDriveId, GroupId = SelectedGroup.Id };
                    }
                    // The service's own result becomes the return value of the method.
                    success = await _appConfigurationService.UpdateAppSettingsForGroupAsync(SelectedGroup.Id, remoteGroupOverrideChanges);
                }
            } catch (Exception exp) {
                _logger.LogError(exp, "Problem updated group settings: {Message}", exp.Message);
                // An exception from any step, including URL resolution and copying, is logged and
                // turned into a false result instead of being rethrown.
                success = false;
            } finally {
                // Runs on every exit, including the early return for a null copy result, so IsBusy
                // is always cleared.
                IsBusy = false;
            }

            return success;
        }

        /// <summary>
        /// Update the GroupsListOrder.
        /// </summary>
        /// <param name="reorderedGroups">The reordered groups.</param>
        /// <returns>
        /// Returns a boolean indicating whether the update succeeded or not.
        /// </returns>
        public async Task<bool> UpdateGroupsListOrderAsync(List<GroupDM> reorderedGroups) {
            var success = true;
            if (IsBusy) {
                return false;
            }
            try {
                IsBusy = true;
                // Maps the view models to service Group objects in the given order. Groups itself
                // is not reordered here, and an exception is logged and becomes false.
                success = await _appConfigurationService.UpdateGroupsListOrderAsync(_mapper.Map<List<Group>>(reorderedGroups));
            } catch (Exception exp) {
                _logger.LogError(exp, "Problem updating groups list order: {Message}", exp.Message);
                success = false;
            } finally {
                IsBusy = false;
            }
            return success;
        }

        /// <summary>
        /// Should the setting category should be visible.
        /// NOTE: This method needs to be changed if additional categories are added to the group configuration.
        /// </summary>
        /// <param name="category">The setting category to be checked.</param>
        /// <returns>Indicates if category settings are available to be configured by group.</returns>
        public async Task<bool> IsSettingCategoryVisibleAsync(SettingsCategoriesDM category) {
            // ContactLists is always shown without asking the service. Any other category is shown
            // only if the service reports at least one enabled group-configurable setting in it,
            // after the view-model enum is mapped to the service enum.
            var visible = category == SettingsCategoriesDM.ContactLists;
            if (!visible) {
                visible = await _appConfigurationService.CategoryHasAtLeastOneEnabledGroupConfigurableSettingAsync(_mapper.Map<SettingsCategories>(category));
            }
            return visible;
        }

        /// <inheritdoc />
        public override async Task<bool> IsSettingVisibleAsync(string key) {
            // A setting appears for groups only when the base rules show it and the service marks
            // the key as configurable per group. The base check is awaited first.
            return (await base.IsSettingVisibleAsync(key)) && _appConfigurationService.IsSettingGroupConfigurable(key);
        }

        /// <inheritdoc />
        public override void ChangeSettingAppliedToGroupSettings(string key, SettingsCategoriesDM category, bool applied) {
            if (SelectedGroup == null) {
                return;
            }

            var serviceGroup = _appConfigurationService.Groups.FirstOrDefault(g => g.Id == SelectedGroup.Id);
            if (serviceGroup == null) {
                // Nothing changes without a selected group or when the service has no group with
                // that ID, because the service copy supplies the value restored when an override
                // is applied.
                return;
            }

            // Every case follows one pattern. When applied, the override is rebuilt from the
            // service's stored group value, or from the organisation value or a fixed default when
            // the service has none. When not applied, it is set to null so the group inherits. A
            // key with no case changes no field but still reaches the refresh steps after the
            // switch.
            switch (key) {
                case "UserInterface:HomepageCustomization":
                    SelectedGroup.GroupSettings.HomepageCustomizationJson = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.HomepageCustomizationJson, OrganizationSettings.HomepageCustomizationJson?.EffectiveValue ?? string.Empty) : null;
                    // Reparses the typed homepage object from the new JSON, or clears it when the
                    // override was removed.
                    SetHomePageCustomizationSettings();
                    break;
                case "KnowledgeCollectionServiceSettings:CollectionsTerm":
                    SelectedGroup.GroupSettings.CollectionsTerm = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.CollectionsTerm, OrganizationSettings.CollectionsTerm?.EffectiveValue ?? CollectionsTerm.Collections) : null;
                    break;
                case "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId":
                    // The service keeps a drive ID under this key while the group view holds a
                    // URL, so the service value goes into the URL field first and is translated
                    // below.
                    SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.KnowledgeCaptureDriveId, OrganizationSettings.KnowledgeCaptureDriveUrl?.EffectiveValue ?? string.Empty) : null;
                    // Translation runs only when the value differs from the organisation URL. With
                    // no stored group value, the organisation URL is the default; it is already a
                    // URL and matches, so it is kept. A stored drive ID differs and is turned into
                    // its URL.
                    if (SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl is { } && SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl.EffectiveValue != OrganizationSettings.KnowledgeCaptureDriveUrl?.EffectiveValue) {
                        // Needs translation to drive url
                        var kcDriveUrl = _appConfigurationService.GetKCDriveUrlFromDriveId(SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl.EffectiveValue);
                        SelectedGroup.GroupSettings.KnowledgeCaptureDriveUrl.EffectiveValue = kcDriveUrl;
                    }
                    break;
                case "KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointRead":
                    SelectedGroup.GroupSettings.UseOnlyDelegatedPermissionsForSharePointRead = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.UseOnlyDelegatedPermissionsForSharePointRead, OrganizationSettings.UseOnlyDelegatedPermissionsForSharePointRead?.EffectiveValue ?? false) : null;
                    break;
                case "KnowledgeCollectionServiceSettings:UseOnlyDelegatedPermissionsForSharePointWrite":
                    SelectedGroup.GroupSettings.UseOnlyDelegatedPermissionsForSharePointWrite = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.UseOnlyDelegatedPermissionsForSharePointWrite, OrganizationSettings.UseOnlyDelegatedPermissionsForSharePointWrite?.EffectiveValue ?? false) : null;
                    break;
                case "KnowledgeCollectionServiceSettings:EnableLocationOnImages":
                    SelectedGroup.GroupSettings.EnableLocationOnImages = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                        serviceGroup.GroupSettings.EnableLocationOnImages, OrganizationSettings.EnableLocationOnImages?.EffectiveValue ?? false) : null;
                    break;
                case "KnowledgeCollectionServiceSettings:AllowFlashWhenTakingImages":
                    SelectedGroup.GroupSettings.AllowFlashWhenTakingImages = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                        serviceGroup.GroupSettings.AllowFlashWhenTakingImages, OrganizationSettings.AllowFlashWhenTakingImages?.EffectiveValue ?? CameraFlashDM.Auto) : null;
                    break;
                case "CallServiceSettings:VideoClipsEnabled":
                    SelectedGroup.GroupSettings.VideoClipsEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                                                                        serviceGroup.GroupSettings.VideoClipsEnabled, OrganizationSettings.VideoClipsEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "CallServiceSettings:FlashlightEnabled":
                    SelectedGroup.GroupSettings.FlashlightEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                                                                        serviceGroup.GroupSettings.FlashlightEnabled, OrganizationSettings.FlashlightEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "CallServiceSettings:ClosedCaptionsSpokenLanguage":
                    SelectedGroup.GroupSettings.ClosedCaptionsSpokenLanguage = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                        serviceGroup.GroupSettings.ClosedCaptionsSpokenLanguage, OrganizationSettings.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us") : null;
                    break;
                case "Ida:SelectedDocConfigs":
                    SelectedGroup.GroupSettings.IdaSelectedDocumentSourcesJson = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaSelectedDocumentSourcesJson, OrganizationSettings.IdaSelectedDocumentSourcesJson?.EffectiveValue ?? string.Empty) : null;
                    // Reparses the typed source selection from the new JSON, applying the same
                    // document-use check as SetIdaDocumentSourcesSettings.
                    SetIdaDocumentSourcesSettings();
                    break;
                case "Ida:UseChat":
                    SelectedGroup.GroupSettings.IdaUseChatEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaUseChatEnabled, OrganizationSettings.IdaUseChatEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "Ida:UseCall":
                    SelectedGroup.GroupSettings.IdaUseCallEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaUseCallEnabled, OrganizationSettings.IdaUseCallEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "Ida:UseCollection":
                    SelectedGroup.GroupSettings.IdaUseCollectionEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaUseCollectionEnabled, OrganizationSettings.IdaUseCollectionEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "Ida:UseImage":
                    SelectedGroup.GroupSettings.IdaUseImageEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaUseImageEnabled, OrganizationSettings.IdaUseImageEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "Ida:UseDocument":
                    SelectedGroup.GroupSettings.IdaUseDocumentEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.IdaUseDocumentEnabled, OrganizationSettings.IdaUseDocumentEnabled?.EffectiveValue ?? false) : null;
                    break;
                case "CallServiceSettings:SelectedMediaProfileName":
                    SelectedGroup.GroupSettings.SelectedMediaProfileName = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id,
                        serviceGroup.GroupSettings.SelectedMediaProfileName, OrganizationSettings.SelectedMediaProfileName?.EffectiveValue ?? "Auto") : null;
                    break;
                case "CallServiceSettings:RemoteParticipantMicrophoneControlEnabled":
                    // The remote-participant control settings fall back to true when neither the
                    // service nor the organisation supplies a value. Most other flags in this
                    // switch fall back to false.
                    SelectedGroup.GroupSettings.RemoteParticipantMicrophoneControlEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.RemoteParticipantMicrophoneControlEnabled, OrganizationSettings.RemoteParticipantMicrophoneControlEnabled?.EffectiveValue ?? true) : null;
                    break;
                case "CallServiceSettings:RemoteParticipantCameraControlEnabled":
                    SelectedGroup.GroupSettings.RemoteParticipantCameraControlEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.RemoteParticipantCameraControlEnabled, OrganizationSettings.RemoteParticipantCameraControlEnabled?.EffectiveValue ?? true) : null;
                    break;
                case "CallServiceSettings:RemoteParticipantRecordingControlEnabled":
                    SelectedGroup.GroupSettings.RemoteParticipantRecordingControlEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.RemoteParticipantRecordingControlEnabled, OrganizationSettings.RemoteParticipantRecordingControlEnabled?.EffectiveValue ?? true) : null;
                    break;
                case "CallServiceSettings:RemoteParticipantFlashlightControlEnabled":
                    SelectedGroup.GroupSettings.RemoteParticipantFlashlightControlEnabled = applied ? GetEffectiveAppSettingForAppliedGroupSetting(key, SelectedGroup.Id, serviceGroup.GroupSettings.RemoteParticipantFlashlightControlEnabled, OrganizationSettings.RemoteParticipantFlashlightControlEnabled?.EffectiveValue ?? true) : null;
                    break;
            }
            // After any key, the group settings recompute their local applied-change state for the
            // category, given a new object built from IdaDocumentSourceSettings.
            SelectedGroup.GroupSettings.UpdateLocalAppliedChangesToGroupSettings(category, new(IdaDocumentSourceSettings));
            // The edits change members inside SelectedGroup, not the reference, so the generated
            // setter raises nothing. Raising the notification by hand makes bindings read the
            // group again.
            OnPropertyChanged(nameof(SelectedGroup));
        }

        /// <summary>
        /// Imports groups from Entra.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanImportFromEntra))]
        protected async Task ImportFromEntraAsync() {
            // Stops a second run while busy or importing. This is the same test that
            // CanImportFromEntra gives the generated command.
            if (IsBusy || IsImporting) {
                return;
            }

            try {
                IsBusy = true;
                // IsImporting is kept apart from IsBusy and is true only during this import.
                IsImporting = true;
                var importedEntraGroups = await _appConfigurationService.ImportGroupsFromEntraAsync();
                // Drops Entra groups whose ExternalGroupId already belongs to a group in Groups,
                // so only new groups are offered. For example, if Entra returns external IDs A, B
                // and C and Groups already holds B, the list keeps A and C. A null result from the
                // service stays null.
                importedEntraGroups = importedEntraGroups?.ExceptBy(Groups.Select(group => group.ExternalGroupId), entraGroup => entraGroup.ExternalGroupId).ToList();
                // The candidates are published in a notification instead of being created here.
                // Groups are created separately by CreateGroupsAsync with a chosen list.
                NotificationHelper.RaiseNormal(AppConfigurationNotificationCodeDM.EntraGroupsImported, _mapper.Map<List<EntraGroupDM>>(importedEntraGroups));
            } catch (Exception exp) {
                // Failures are only logged; nothing is rethrown or returned, and the finally block
                // resets both flags.
                _logger.LogError(exp, "Problem importing groups: {Message}", exp.Message);
            } finally {
                IsBusy = false;
                IsImporting = false;
            }
        }

        /// <summary>
        /// Creates groups.
        /// </summary>
        /// <param name="entraGroups">The Entra groups to create.</param>
        [RelayCommand]
        public async Task CreateGroupsAsync(List<EntraGroupDM> entraGroups) {
            if (IsBusy) {
                return;
            }

            try {
                IsBusy = true;
                // Unlike the update methods, this method does not catch exceptions; they reach the
                // caller after the finally block clears IsBusy.
                await _appConfigurationService.CreateGroupsAsync(_mapper.Map<List<EntraGroup>>(entraGroups));
            } finally {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Update group name.
        /// </summary>
        /// <param name="newName">The new group name.</param>
        [RelayCommand]
        public async Task UpdateGroupNameAsync(string newName) {
            if (IsBusy || SelectedGroup == null) {
                return;
            }

            try {
                IsBusy = true;
                // Only the service is called. The local GroupDM keeps its old name until
                // HandleGroupsChanged rebuilds Groups.
                await _appConfigurationService.UpdateGroupNameAsync(SelectedGroup.Id, newName);
            } finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes a Group.
        /// </summary>
        /// <param name="groupId">The group Id.</param>
        [RelayCommand]
        public async Task DeleteGroupAsync(string groupId) {
            if (IsBusy) {
                return;
            }

            try {
                IsBusy = true;
                // Deletes by the given ID rather than by SelectedGroup, and SelectedGroup is not
                // cleared here.
                await _appConfigurationService.DeleteGroupAsync(groupId);
            } finally {
                IsBusy = false;
            }
        }

        /// <inheritdoc />
        protected override (RemoteAppSettingsDM, RemoteAppSettingsDM) GetDstAndSrcAppSettings(SettingsCategoriesDM category, bool toOriginal) {
            // The destination is always a new, empty object and the source is the selected group's
            // settings; neither category nor toOriginal affects the result.
            return (new RemoteAppSettingsDM(), SelectedGroup?.GroupSettings);
        }

        /// <inheritdoc />
        protected override HomePageCustomizationSettingsDM? GetHomePageCustomizationSettings() {
            // Returns the typed object that SetHomePageCustomizationSettings built, or null when
            // no group is selected.
            return SelectedGroup?.HomePageCustomizationSettings;
        }

        /// <inheritdoc />
        protected override SelectedIdaDocumentSourcesDM? GetSelectedIdaDocumentSources() {
            // Returns the typed selection that SetIdaDocumentSourcesSettings built, or null when
            // no group is selected or document use is off.
            return SelectedGroup?.SelectedIdaDocumentSources;
        }
    
        /// <inheritdoc />
        protected override async Task<bool> CanCopySettingAsync(SettingsCategoriesDM givenCategory, SettingsCategoriesDM targetCategory) {
            // Settings can be copied only from the organisation category, and only into a target
            // category that the service reports as having at least one enabled group-configurable
            // setting. Any other source category returns false without a service call.
            var visible = givenCategory == SettingsCategoriesDM.OrganizationSettings;
            if(visible) {
                visible = await _appConfigurationService.CategoryHasAtLeastOneEnabledGroupConfigurableSettingAsync(_mapper.Map<SettingsCategories>(targetCategory));
            }
            return visible;
        }
    
        /// <summary>
        /// Gets an effective setting for an applied group setting. If no setting was retrieved from the service than use the default value provided.
        /// </summary>
        /// <typeparam name="T">The "display value" type.</typeparam>
        /// <typeparam name="S">The "service value" type.</typeparam>
        /// <param name="key">The setting key of a group setting.</param>
        /// <param name="groupId">The group id.</param>
        /// <param name="serviceSetting">The service setting retrieved from the service.</param>
        /// <param name="defaultValue">If the service setting is null use the default value.</param>
        /// <returns>An effective setting.</returns>
        private EffectiveAppSettingDM<T> GetEffectiveAppSettingForAppliedGroupSetting<T, S>(string key, string groupId, EffectiveAppSetting<S>? serviceSetting, T defaultValue) {
            // The mapper converts the service-side setting of type S into the display-side setting
            // of type T.
            var result = _mapper.Map<EffectiveAppSettingDM<T>?>(serviceSetting);
            // When the mapping yields null, as when the service has no setting, a new setting is
            // built from the key, the group ID and the fallback value. The caller therefore always
            // gets a non-null override.
            result ??= new EffectiveAppSettingDM<T>() { Key = key, EffectiveValue = defaultValue, GroupId = groupId };
            return result;
        }

        /// <summary>
        /// Handle when Groups are changed.
        /// </summary>
        private void HandleGroupsChanged() {
            // Takes a list copy of the service's groups before mapping, so the mapping and the
            // loop below work over the same fixed set.
            var serviceGroups = _appConfigurationService.Groups.ToList();

            var groupViewModels = _mapper.Map<List<GroupDM>>(serviceGroups);
            foreach (var serviceGroup in serviceGroups) {
                // Matches each mapped GroupDM back to its service group by ID to reach the stored
                // drive ID.
                var viewModelGroup = groupViewModels.Find(g => g.Id == serviceGroup.Id);
                if (viewModelGroup != null) {
                    var knowledgeCaptureDriveId = serviceGroup.GroupSettings.KnowledgeCaptureDriveId?.EffectiveValue;
                    if (knowledgeCaptureDriveId != null) {
                        // Translate KC Drive Id to Drive URL
                        var kcDriveUrl = _appConfigurationService.GetKCDriveUrlFromDriveId(knowledgeCaptureDriveId);
                        // A drive ID from the service is shown as a URL under the same drive ID
                        // key. A group without a stored ID keeps the URL field as the mapper left
                        // it.
                        viewModelGroup.GroupSettings.KnowledgeCaptureDriveUrl = new EffectiveAppSettingDM<string>() { Key = "KnowledgeCollectionServiceSettings:KnowledgeCaptureDriveId", EffectiveValue = kcDriveUrl, GroupId = serviceGroup.Id };
                    }

                    // Sets up applied-change tracking for each group once the drive URL is in
                    // place, using a new object built from IdaDocumentSourceSettings.
                    viewModelGroup.GroupSettings.InitializeAppliedChangesToGroupSettings(new(IdaDocumentSourceSettings));
                }
            }
            // Replacing the whole collection, rather than editing it in place, raises a Groups
            // change and discards local edits. ResetGroups depends on this.
            Groups = new ObservableCollection<GroupDM>(groupViewModels);

            if(SelectedGroup != null) {
                // The selection moves to the new object with the same ID, or becomes null if that
                // group no longer exists.
                SelectedGroup = Groups.FirstOrDefault(g => g.Id == SelectedGroup.Id);
            }
        }

        /// <summary>
        /// Determines whether import mode can be enabled.
        /// </summary>
        /// <returns>Indicates whether import mode can be enabled.</returns>
        private bool CanImportFromEntra() => !IsBusy && !IsImporting;
    }
}
