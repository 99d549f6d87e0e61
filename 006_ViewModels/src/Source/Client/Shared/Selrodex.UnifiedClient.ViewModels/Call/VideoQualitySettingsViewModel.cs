/*
 * Chooses a named media profile and applies its video send constraints to the active call. When
 * the call-active state changes, it rebuilds the profile list from the built-in defaults plus
 * custom profiles parsed from app settings JSON. It then applies the profile named in settings,
 * falling back to "Auto". The ApplyMediaProfile command lets a caller pick a profile by name while
 * a call can accept constraints. Call state and call info changes only refresh that command's
 * availability. Outgoing video stats are mapped into the view-model type for display.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services;
using Humanizer;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public partial class VideoQualitySettingsViewModel : ObservableObject, IVideoQualitySettingsViewModel
{
    private readonly ICallService _callService;
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly IMapper _mapper;

    [ObservableProperty]
    private List<OutgoingVideoMediaStats> outgoingVideoMediaStats = new List<OutgoingVideoMediaStats>();

    [ObservableProperty]
    private string selectedMediaProfileName = "Auto";

    [ObservableProperty]
    private VideoSendConstraints selectedMediaProfileVideoConstraints = DefaultMediaProfiles.AutoMediaProfile.VideoSendConstraints();

    /// <summary>
    /// This starts as the defaults only; custom profiles are appended each time the call-active
    /// state changes.
    /// </summary>
    private IReadOnlyList<MediaProfileDM> _mediaProfiles = DefaultMediaProfiles.Profiles;
    private List<MediaProfileDM> _customMediaProfilesFromAppSettings = new();

    public VideoQualitySettingsViewModel(ICallService callService, IAppConfigurationService appConfigurationService, IMapper mapper)
    {
        _callService = callService;
        _appConfigurationService = appConfigurationService;
        _mapper = mapper;

        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
        // The generated command already exists during construction, so its NotifyCanExecuteChanged
        // can be passed directly as the callback.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.CallState), ApplyMediaProfileCommand.NotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.ActiveCallInfo), ApplyMediaProfileCommand.NotifyCanExecuteChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.OutgoingVideoMediaStats), HandleOutgoingVideoMediaStatsUpdated);
    }

    [RelayCommand(CanExecute = nameof(CanApplyMediaProfile))]
    public async Task ApplyMediaProfileAsync(string mediaProfileName)
    {
        // The stored name comes from the resolved profile, so an unknown name becomes the Auto
        // profile's name.
        UpdateSelectedMediaProfileNameAndVideoConstraints(mediaProfileName);

        await SetVideoConstraintsAsync(SelectedMediaProfileVideoConstraints);
    }

    private MediaProfileDM GetMediaProfile(string profileName)
    {
        // The first match wins. Defaults precede custom profiles in the list, so a custom profile
        // named like a default is never chosen.
        MediaProfileDM? mediaProfile = _mediaProfiles.FirstOrDefault(x => x.Name == profileName);
        return mediaProfile ?? DefaultMediaProfiles.AutoMediaProfile;
    }

    private void HandleOutgoingVideoMediaStatsUpdated()
    {
        OutgoingVideoMediaStats = _mapper.Map<List<OutgoingVideoMediaStats>>(_callService.OutgoingVideoMediaStats);
    }

    /// <summary>
    /// Order matters: the list is rebuilt before the profile named in settings is looked up, so a
    /// custom profile name can resolve.
    /// </summary>
    private async void HandleIsCallActiveChanged()
    {
        ApplyMediaProfileCommand.NotifyCanExecuteChanged();
        UpdateMediaProfiles();

        await UpdateSelectedMediaProfileAsync();
    }

    private async Task UpdateSelectedMediaProfileAsync()
    {
        // Constraints are applied only while the call is active, not disconnected, and has a
        // non-empty call id.
        if (CanApplyMediaProfile())
        {
            string selectedMediaProfileName = _appConfigurationService.EffectiveSettings?.SelectedMediaProfileName?.EffectiveValue ?? "Auto";
            UpdateSelectedMediaProfileNameAndVideoConstraints(selectedMediaProfileName);

            await SetVideoConstraintsAsync(SelectedMediaProfileVideoConstraints);
        }
    }

    private void UpdateMediaProfiles()
    {
        List<MediaProfileDM> customMediaProfilesFromAppSettings = GetCustomMediaProfilesFromAppSettings();
        // Rebuilt from scratch each time, with defaults first, so repeated call starts do not add
        // duplicate custom entries.
        _mediaProfiles = [.. DefaultMediaProfiles.Profiles, .. customMediaProfilesFromAppSettings];
    }

    private void UpdateSelectedMediaProfileNameAndVideoConstraints(string mediaProfileName)
    {
        var mediaProfile = GetMediaProfile(mediaProfileName);
        SelectedMediaProfileName = mediaProfile.Name;
        SelectedMediaProfileVideoConstraints = mediaProfile.VideoSendConstraints();
    }

    private List<MediaProfileDM> GetCustomMediaProfilesFromAppSettings()
    {
        // A missing settings object or value yields an empty string, which is passed to FromJson.
        string? customMediaProfilesSettingsJson = _appConfigurationService.EffectiveSettings?.CustomMediaProfilesSettingsJson?.EffectiveValue ?? string.Empty;
        _customMediaProfilesFromAppSettings = CustomMediaProfilesSettingsDM.FromJson(customMediaProfilesSettingsJson).CustomMediaProfiles;
        List<MediaProfileDM> returnMediaProfiles = new();

        foreach (MediaProfileDM mediaProfile in _customMediaProfilesFromAppSettings)
        {
            returnMediaProfiles.Add(mediaProfile);
        }
        return returnMediaProfiles;
    }

    private async Task SetVideoConstraintsAsync(VideoSendConstraints videoSendConstraints)
    {
        // The view-model constraint type is converted to the service model type before it is
        // handed to the call service.
        Services.Models.Call.VideoSendConstraints mappedSettings = _mapper.Map<Services.Models.Call.VideoSendConstraints>(videoSendConstraints);
        await _callService.SetVideoConstraintsAsync(mappedSettings);
    }

    private bool CanApplyMediaProfile()
    {
        return (_callService.IsCallActive && _callService.CallState != Services.Models.Call.CallState.Disconnected && !string.IsNullOrEmpty(_callService.ActiveCallInfo.CallId));
    }
}
