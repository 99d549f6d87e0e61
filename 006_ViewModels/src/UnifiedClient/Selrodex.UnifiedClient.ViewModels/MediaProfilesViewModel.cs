/*
 * Manages the list of media profiles for selection and editing, built as the built-in defaults
 * followed by custom profiles read from the application settings. Each settings change parses the
 * custom profiles JSON into a snapshot list and copies it into a working list that the add, update
 * and delete commands change. Every edit rebuilds MediaProfiles from the working list, while
 * MediaProfilesAvailableInCall is built from the snapshot and refreshed only when the call service
 * reports a change in IsCallActive. The working list can be written back as JSON or reset to the
 * snapshot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class MediaProfilesViewModel : ViewModelBase, IMediaProfilesViewModel, IDisposable
    {
        private readonly IAppConfigurationService _appConfigurationService;
        private readonly ICallService _callService;

        /// <summary>
        /// Set once by Dispose; no other member reads it.
        /// </summary>
        private bool _disposed;

        [ObservableProperty]
        private IReadOnlyList<MediaProfileDM> _mediaProfiles = DefaultMediaProfiles.Profiles;

        [ObservableProperty]
        private IReadOnlyList<MediaProfileDM> _mediaProfilesAvailableInCall = DefaultMediaProfiles.Profiles;

        /// <summary>
        /// Working copy that the edit commands change in place; changing it in place raises no
        /// change notification for this property, only the reassigned MediaProfiles does.
        /// </summary>
        [ObservableProperty]
        private List<CustomMediaProfileItemComponentDM> _customMediaProfileItems = new List<CustomMediaProfileItemComponentDM>();

        /// <summary>
        /// Snapshot from the last settings parse; the working list is a separate list from it, but
        /// GetRange copies only references, so both lists hold the same item objects.
        /// </summary>
        private List<CustomMediaProfileItemComponentDM> _customMediaProfileItemsFromAppSettings = new List<CustomMediaProfileItemComponentDM>();

        /// <summary>
        /// Falls back to "Auto" when settings give no selected name.
        /// </summary>
        private string _selectedMediaProfileName = "Auto";

        public MediaProfilesViewModel(IAppConfigurationService appConfigurationService, ICallService callService)
        {
            _appConfigurationService = appConfigurationService;
            _callService = callService;

            _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
            _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
            // Run once now so both lists and MediaProfiles hold the stored profiles before any
            // callback fires.
            HandleApplicationSettingsChanged();
        }

        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern; there is no finalizer work to skip.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls stop here, so disposing twice does nothing more.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        [RelayCommand]
        public void AddNewMediaProfile(CustomMediaProfileItemComponentDM newCustomMediaProfileItem)
        {
            // No check for a duplicate Id, so adding the same Id twice keeps both entries.
            CustomMediaProfileItems.Add(newCustomMediaProfileItem);
            UpdateMediaProfiles();
        }

        [RelayCommand]
        public void UpdateMediaProfile(CustomMediaProfileItemComponentDM updatedMediaProfileItem)
        {
            //Find index of the updatedMediaProfileItem by ID and if found repplace the item at that index
            var index = CustomMediaProfileItems.FindIndex(x => x.Id == updatedMediaProfileItem.Id);

            // FindIndex gives -1 when no item has this Id; then nothing is replaced, yet
            // MediaProfiles is still rebuilt.
            if (index != -1)
            {
                CustomMediaProfileItems[index] = updatedMediaProfileItem;
            }

            UpdateMediaProfiles();
        }

        [RelayCommand]
        public void DeleteMediaProfile(CustomMediaProfileItemComponentDM mediaProfileItem)
        {
            //Remove all items that match the ID of the mediaProfileItem
            CustomMediaProfileItems.RemoveAll(x => x.Id == mediaProfileItem.Id);
            // Rebuilt even if no Id matched and nothing was removed.
            UpdateMediaProfiles();
        }

        [RelayCommand]
        public void SetSelectedProfileName(string profileName)
        {
            // Exact, case-sensitive name match; if two items share the name, both become the
            // default. MediaProfiles is not rebuilt here.
            _selectedMediaProfileName = profileName;
            foreach (var customMediaProfileItem in CustomMediaProfileItems)
            {
                customMediaProfileItem.IsCurrentDefaultProfile = customMediaProfileItem.Name == profileName;
            }
        }

        //Public method to aggregate custom media profile to a CustomMediaProfilesSettingsDM and then convert CustomMediaProfilesSettingsDM to Json
        public string GetNewCustomMediaProfilesSettingsJson()
        {
            // Only Id, Name, MaxHeight, MaxFrameRate and MaxBitRate are copied, so the default
            // flag and the selected name are not part of this JSON.
            CustomMediaProfilesSettingsDM customMediaProfilesSettings = new CustomMediaProfilesSettingsDM();

            foreach (var customMediaProfileItem in CustomMediaProfileItems)
            {
                customMediaProfilesSettings.CustomMediaProfiles.Add(new MediaProfileDM
                {
                    Id = customMediaProfileItem.Id,
                    Name = customMediaProfileItem.Name,
                    MaxHeight = customMediaProfileItem.MaxHeight,
                    MaxFrameRate = customMediaProfileItem.MaxFrameRate,
                    MaxBitRate = customMediaProfileItem.MaxBitRate
                });
            }

            return customMediaProfilesSettings.ToJson();
        }

        public void ResetCustomMediaProfileItems()
        {
            // Copies the snapshot into a new list, discarding unsaved adds and deletes; the item
            // objects are shared with the snapshot.
            CustomMediaProfileItems = _customMediaProfileItemsFromAppSettings.GetRange(0, _customMediaProfileItemsFromAppSettings.Count);
            UpdateMediaProfiles();
        }

        private void HandleApplicationSettingsChanged()
        {
            _customMediaProfileItemsFromAppSettings.Clear();
            // Null settings or a null value at either level gives "Auto".
            _selectedMediaProfileName = _appConfigurationService.EffectiveSettings?.SelectedMediaProfileName?.EffectiveValue ?? "Auto";
            var customMediaProfilesSettings = CustomMediaProfilesSettingsDM.FromJson(_appConfigurationService.EffectiveSettings?.CustomMediaProfilesSettingsJson?.EffectiveValue ?? string.Empty);
            foreach (var mediaProfile in customMediaProfilesSettings.CustomMediaProfiles)
            {
                // With the selected name "HD", only a profile named exactly "HD" gets marked as
                // the default.
                var isDefaultProfile = _selectedMediaProfileName == mediaProfile.Name;
                _customMediaProfileItemsFromAppSettings.Add(mediaProfile.ToCustomMediaProfileItemComponentDM(isDefaultProfile));
            }

            // A copy, so later edits to the working list leave the snapshot's membership
            // unchanged.
            CustomMediaProfileItems = _customMediaProfileItemsFromAppSettings.GetRange(0, _customMediaProfileItemsFromAppSettings.Count);
            UpdateMediaProfiles();
        }

        /// <summary>
        /// Fires on any IsCallActive change, whatever the new value; until the first change the
        /// in-call list holds only the defaults.
        /// </summary>
        private void HandleIsCallActiveChanged()
        {
            //Set MediaProfilesAvailableInCall to be the Default list plus all the CustomMediaProfileItems we know about
            UpdateMediaProfilesAvailableInCall(_customMediaProfileItemsFromAppSettings);
        }

        private void UpdateMediaProfiles()
        {
            var customMediaProfileList = GetCustomMediaProfiles(CustomMediaProfileItems);
            // Defaults come first, then custom profiles in list order; with 3 defaults and 2
            // custom items the list has 5 entries, and the customs sit at indexes 3 and 4.
            MediaProfiles = new[] { DefaultMediaProfiles.Profiles, customMediaProfileList }.SelectMany(x => x).ToList();
        }

        private void UpdateMediaProfilesAvailableInCall(List<CustomMediaProfileItemComponentDM> customMediaProfileItems)
        {
            var customMediaProfileList = GetCustomMediaProfiles(customMediaProfileItems);
            MediaProfilesAvailableInCall = new[] { DefaultMediaProfiles.Profiles, customMediaProfileList }.SelectMany(x => x).ToList();
        }

        private static List<MediaProfileDM> GetCustomMediaProfiles(List<CustomMediaProfileItemComponentDM> customMediaProfileItems)
        {
            var customMediaProfiles = new List<MediaProfileDM>();
            foreach (var customMediaProfileItem in customMediaProfileItems)
            {
                // Each item is added as a MediaProfileDM, keeping the input order.
                customMediaProfiles.Add(customMediaProfileItem);
            }

            return customMediaProfiles;
        }
    }
}
