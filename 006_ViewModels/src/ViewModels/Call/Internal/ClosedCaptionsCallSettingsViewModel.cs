/*
 * Keeps the call's closed-caption language state in step with the call service and the application
 * settings. The constructor subscribes to call-state, caption-info and settings changes, binds the
 * custom-captions feature flag one way, and seeds the language properties from the current
 * settings. Two commands send the user's caption language and local spoken language to the call
 * service. Each sets a "was chosen" flag first. Until the user chooses a caption language, any
 * change to caption info makes the view model set one itself: the translation code of the active
 * custom local language, or an empty string. Ending a call clears both flags.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Call;

namespace Selrodex.UnifiedClient.ViewModels.ViewModels.Call.Internal
{
  public partial class ClosedCaptionsCallSettingsViewModel : ObservableObject, IClosedCaptionsCallSettingsViewModel
  {
    [ObservableProperty]
    private string _captionLanguage = string.Empty;

    [ObservableProperty]
    private bool _isCaptionLanguageSet;

    [ObservableProperty]
    private bool _isCustomClosedCaptionsFeatureEnabled;

    [ObservableProperty]
    private string _localSpokenLanguage = string.Empty;

    [ObservableProperty]
    private string _localSpokenLanguageTranslationCode = string.Empty;

    [ObservableProperty]
    private bool _isLocalSpokenLanguageSet;

    private readonly ICallService _callService;
    private readonly IAppConfigurationService _appConfigurationService;

    [ObservableProperty]
    private string _spokenLanguage = string.Empty;

    [ObservableProperty]
    private IReadOnlyCollection<string> _supportedCaptionLanguages = new List<string>();

    [ObservableProperty]
    private IReadOnlyCollection<string> _supportedLocalSpokenLanguages = new List<string>();

    public ClosedCaptionsCallSettingsViewModel(ICallService callService, IAppConfigurationService appConfigurationService)
    {
      _callService = callService;
      _appConfigurationService = appConfigurationService;

      _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), HandleIsCallActiveChanged);
      _callService.RegisterPropertyChangedCallback(nameof(ICallService.ClosedCaptionsInfo), HandleClosedCaptionsInfoChanged);
      _callService.RegisterPropertyChangedCallback(nameof(ICallService.CustomClosedCaptionsInfo), HandleCustomClosedCaptionsInfoChanged);
      this.Bind<bool, ClosedCaptionsCallSettingsViewModel, ICallService, bool>(vm => vm.IsCustomClosedCaptionsFeatureEnabled, _callService, s => s.IsCustomClosedCaptionsFeatureEnabled, BindingMode.OneWay);
      _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
      HandleApplicationSettingsChanged();
    }

    [RelayCommand]
    private async Task SetCaptionLanguageAsync(string language)
    {
      // The flag is set before the await, so a caption-info callback that arrives during the call
      // already sees the user's choice. A blank language clears the flag, which turns automatic
      // selection back on.
      IsCaptionLanguageSet = !string.IsNullOrWhiteSpace(language);
      await _callService.SetClosedCaptionsCaptionLanguageAsync(language);
    }

    [RelayCommand]
    public async Task SetLocalSpokenLanguageAsync(string localSpokenLanguage)
    {
      // A non-blank language turns custom captions on for that language. A blank one turns them
      // off.
      IsLocalSpokenLanguageSet = !string.IsNullOrWhiteSpace(localSpokenLanguage);

      if (IsLocalSpokenLanguageSet)
      {
        await _callService.EnableCustomClosedCaptionsAsync(localSpokenLanguage);
      }
      else
      {
        await _callService.DisableCustomClosedCaptionsAsync();
      }
    }

    private void HandleIsCallActiveChanged()
    {
      // Clearing the flags when the call ends lets automatic caption-language selection apply
      // again in the next call.
      if (!_callService.IsCallActive)
      {
        IsCaptionLanguageSet = false;
        IsLocalSpokenLanguageSet = false;
      }
    }

    /// <summary>
    /// This is async void because it is used as a plain callback. The registering service cannot
    /// await it.
    /// </summary>
    private async void HandleClosedCaptionsInfoChanged()
    {
      SupportedCaptionLanguages = _callService.ClosedCaptionsInfo.SupportedCaptionLanguages;
      // The language properties are refreshed before the automatic selection so both read the same
      // latest info.
      UpdateLanguageProperties();
      await UpdateCaptionLanguageStateAsync();
    }

    private async void HandleCustomClosedCaptionsInfoChanged()
    {
      SupportedLocalSpokenLanguages = _callService.CustomClosedCaptionsInfo.SupportedLocalSpokenLanguages;
      UpdateLanguageProperties();
      await UpdateCaptionLanguageStateAsync();
    }

    private void HandleApplicationSettingsChanged()
    {
      UpdateLanguageProperties();
    }

    /// <summary>
    /// Precedence: the live call value, then the effective setting, then "en-us". For example, with
    /// an empty call SpokenLanguage and no setting, SpokenLanguage becomes "en-us".
    /// LocalSpokenLanguage then also becomes "en-us" unless custom captions are enabled with a
    /// non-blank language. CaptionLanguage becomes the mapped translation code, or the raw code if
    /// the mapping returns null.
    /// </summary>
    private void UpdateLanguageProperties()
    {
      SpokenLanguage = string.IsNullOrWhiteSpace(_callService.ClosedCaptionsInfo.SpokenLanguage)
        ? _appConfigurationService.EffectiveSettings?.ClosedCaptionsSpokenLanguage?.EffectiveValue ?? "en-us"
        : _callService.ClosedCaptionsInfo.SpokenLanguage;

      LocalSpokenLanguage =
        _callService.CustomClosedCaptionsInfo.IsEnabled &&
        !string.IsNullOrWhiteSpace(_callService.CustomClosedCaptionsInfo.LocalSpokenLanguage)
        ? _callService.CustomClosedCaptionsInfo.LocalSpokenLanguage
        : SpokenLanguage;

      LocalSpokenLanguageTranslationCode =
        ClosedCaptionsLanguages.MapSpeechLanguageCodeToTranslationCode(LocalSpokenLanguage) ?? LocalSpokenLanguage;

      CaptionLanguage = string.IsNullOrWhiteSpace(_callService.ClosedCaptionsInfo.CaptionLanguage)
        ? ClosedCaptionsLanguages.MapSpeechLanguageCodeToTranslationCode(SpokenLanguage) ?? SpokenLanguage
        : _callService.ClosedCaptionsInfo.CaptionLanguage;
    }

    private async Task UpdateCaptionLanguageStateAsync()
    {
      // A caption language the user chose is never overwritten here.
      if (!IsCaptionLanguageSet)
      {
        if (_callService.CustomClosedCaptionsInfo.IsActive)
        {
          // While custom captions are active, captions follow the local spoken language. If that
          // language has no mapping, an empty string is sent.
          await _callService.SetClosedCaptionsCaptionLanguageAsync(
            ClosedCaptionsLanguages.MapSpeechLanguageCodeToTranslationCode(
              _callService.CustomClosedCaptionsInfo.LocalSpokenLanguage) ?? string.Empty);
        }
        else
        {
          await _callService.SetClosedCaptionsCaptionLanguageAsync(string.Empty);
        }
      }
    }
  }
}
