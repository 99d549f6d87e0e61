using System.Collections.Generic;
using System.ComponentModel;

using CommunityToolkit.Mvvm.Input;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface IClosedCaptionsCallSettingsViewModel : INotifyPropertyChanged
{
    string CaptionLanguage { get; }

    bool IsCaptionLanguageSet { get; }

    bool IsCustomClosedCaptionsFeatureEnabled { get; }

    bool IsLocalSpokenLanguageSet { get; }

    /// <summary>
    /// The local user spoken language
    /// </summary>
    string LocalSpokenLanguage { get; }

    /// <summary>
    /// The local user spoken language translation code
    /// </summary>
    string LocalSpokenLanguageTranslationCode { get; }

    /// <summary>
    /// The meeting's spoken language - as defined by meeting settings
    /// </summary>
    string SpokenLanguage { get; }

    IReadOnlyCollection<string> SupportedCaptionLanguages { get; }

    IReadOnlyCollection<string> SupportedLocalSpokenLanguages { get; }

    IAsyncRelayCommand<string> SetCaptionLanguageCommand { get; }

    IAsyncRelayCommand<string?> SetLocalSpokenLanguageCommand { get; }
}
