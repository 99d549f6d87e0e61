using CommunityToolkit.Mvvm.ComponentModel;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class HomeScreenActionCardsViewModel : ViewModelBase, IHomeScreenActionCardsViewModel
    {
        #region Private Members

        private readonly ISettingsProvider _settingsProvider;
        [ObservableProperty]
        private bool _showNewMeetingActionCard;
        [ObservableProperty]
        private bool _showCaptureImagesAndVideoActionCard;
        [ObservableProperty]
        private bool _showStartChatActionCard;
        [ObservableProperty]
        private bool _hasAnyCards;

        #endregion

        public HomeScreenActionCardsViewModel(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            _settingsProvider.RegisterPropertyChangedCallback(s => s.HomepageCustomizationJson, HandleCustomizationSettingsChanged);
            HandleCustomizationSettingsChanged();
        }

        /// <summary>
        /// On Home Screen Settings JSON data changed. Update which Action Cards should be shown/hidden.
        /// </summary>
        private void HandleCustomizationSettingsChanged()
        {
            HomePageCustomizationSettingsDM homepageCustomizationSettings = HomePageCustomizationSettingsDM.FromJson(_settingsProvider.HomepageCustomizationJson);

            // Update the visibility of each action card which does not have pinned functionality as pinning and the visibility checks do not apply to that functionality
            ShowNewMeetingActionCard = homepageCustomizationSettings.ActionButtons.Find(a => a.Name == "startCall")?.Enabled ?? false;
            ShowCaptureImagesAndVideoActionCard = homepageCustomizationSettings.ActionButtons.Find(a => a.Name == "captureImagesAndVideo")?.Enabled ?? false;
            ShowStartChatActionCard = homepageCustomizationSettings.ActionButtons.Find(a => a.Name == "startChat")?.Enabled ?? false;
            HasAnyCards = ShowNewMeetingActionCard || ShowCaptureImagesAndVideoActionCard || ShowStartChatActionCard;
        }
    }
}
