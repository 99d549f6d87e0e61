namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// Only available with Teams Interop.
/// Also, only available for regions (USA, EU, and Asia Pacific?)
/// </summary>
public interface IClosedCaptions
{
    /// <summary>
    /// <para>Get the current caption language.</para>
    /// <para>Start with, bypassing required called to `ClosedCaptions.GetCaptionsLanguageAsync()`</para>
    /// </summary>
    string CaptionLanguage { get; }

    /// <summary>
    /// Get the kind the TeamsCaptions.
    /// Start with, bypassing required called to `call.TranscriptionCallFeature.GetSupportedCaptionLanguagesAsync()`
    /// </summary>
    string Kind { get; }

    /// <summary>
    /// <para>
    /// Check if the caption is currently active: 'true' if active.
    /// </para>
    /// <para>Probably, better to use the event.</para>
    /// <para>Initialize, bypassing required called to `closedCaption.IsCaptionsActiveAsync()`</para>
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Check if translation is active true/false.
    /// </summary>
    bool IsTranslationActive { get; }

    /// <summary>
    /// Get the spoken language, which is the MS supported speech recognition langauge code.
    /// </summary>
    string? SpokenLanguage { get; }

    /// <summary>
    /// Gets the caption languages supported by caption API. e.g. 'Teams.Call.TranscriptionCallFeature.GetSupportedCaptionLanguagesAsync()'
    /// </summary>
    IReadOnlyDictionary<string, string> SupportedCaptionLanguages { get; }

    /// <summary>
    /// Gets the spoken languages supported by caption API. e.g. 'Teams.Call.TranscriptionCallFeature.GetSupportedSpokenLanguagesAsync()'
    /// </summary>
    IReadOnlyCollection<string> SupportedSpokenLanguages { get; }

    /// <summary>
    /// Closed Caption Event.
    /// Resister the handler with call.On('onCaptionsReceived');
    /// </summary>
    event EventHandler<CaptionsReceivedEventArgs> CaptionsReceived;

    /// <summary>
    /// Closed Caption Event.
    /// Resister the handler with call.On('onCaptionsLanguageChanged');
    /// </summary>
    event EventHandler<CaptionsLanguageChangedEventArgs> CaptionLanguageChanged;

    /// <summary>
    /// Closed Caption Event.
    /// Resister the handler with call.On('onCurrentCaptionsLanguageChanged');
    /// </summary>
    event EventHandler<CaptionsActiveChangedEventArgs> IsActiveChanged;

    /// <summary>
    /// Closed Caption Event.
    /// Resister the handler with call.On('onCurrentSpokenLanguageChanged');
    /// </summary>
    event EventHandler<CaptionsLanguageChangedEventArgs> SpokenLanguageChanged;

    /// <summary>
    /// Closed Caption Event.
    /// Resister the handler with call.On('onSupportedCaptionLanguagesChanged');
    /// </summary>
    event EventHandler SupportedCaptionLanguagesChanged;

    /// <summary>
    /// Closed Caption Event
    /// Register the handler with ClosedCaptions.On('supportedSpokenLanguagesChanged', ...)
    /// </summary>
    event EventHandler SupportedSpokenLanguagesChanged;

    /// <summary>
    /// <para>Register for Teams closed captions.</para>
    /// <para><para>Returns called is Already Subscribed to Closed Captions</para></para>
    /// </summary>
    Task<bool> RegisterSubscriberAsync(string token, string? spokenLanguage = null);

    /// <summary>
    /// <para>Un-Register for Teams closed captions.</para>
    /// </summary>
    Task UnregisterSubscriberAsync(string token);

    /// <summary>
    /// Set both the caption language and speech recognition language to the supplied parameter
    /// </summary>
    /// <param name="language">
    /// 1st the UI caption language
    /// TTS language
    /// Target language for translation
    /// </param>
    Task SetCaptionLanguageAsync(string language);

    Task SetSpokenLanguageAsync(string language);
}
