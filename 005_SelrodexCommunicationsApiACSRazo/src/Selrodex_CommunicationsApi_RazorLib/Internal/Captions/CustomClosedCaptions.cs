/*
 * Turns the local user's speech into translated captions in a call when the language the user
 * speaks differs from the language the call's captions are set to. The constructor subscribes to
 * call, microphone, captions and recognizer events, and each relevant change re-runs
 * EvaluateSpeechRecognizerState. That method decides whether custom captions are active, and it
 * starts, restarts or stops the speech translation recognizer. Recognized text is injected into
 * the local captions and also sent to peers as JSON over a shared data channel. Peers exchange
 * Enabled and Disabled messages so that each side blocks or unblocks the sender's regular
 * captions. EnableAsync and DisableAsync hold a one-slot semaphore while they update settings and
 * re-evaluate.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

/// <inheritdoc cref="ICustomClosedCaptions" />
internal class CustomClosedCaptions : ICustomClosedCaptions, IAsyncDisposable
{
    /// <summary>
    /// All participants send and listen on this channel id, so both sides must use the same value
    /// for their messages to reach each other.
    /// </summary>
    private const int CustomCaptionsDataChannel = 1000;

    private readonly ILogger _logger;
    
    private readonly ICall _call;
    private readonly IDeviceManager _deviceManager;
    private readonly ISpeechTranslationRecognizer _speechTranslationRecognizer;
    /// <summary>
    /// Set after the first successful cleanup, so that later DisposeAsync calls neither unsubscribe
    /// twice nor close the recognizer again.
    /// </summary>
    private bool _disposed;

    /// <inheritdoc />
    public bool IsActive { get; private set; }
    /// <inheritdoc />
    public bool IsEnabled { get; private set; }   
    /// <inheritdoc />
    public bool IsRecognizerActive { get; private set; } 
    /// <inheritdoc />
    public string LocalSpokenLanguage { get; private set; } = string.Empty;
    /// <inheritdoc />
    public IReadOnlyDictionary<string, string> SupportedLocalSpokenLanguages => SupportedLanguages.LocalSpokenLanguages;

    /// <inheritdoc />
    public event EventHandler? IsActiveChanged;
    /// <inheritdoc />
    public event EventHandler? IsRecognizerActiveChanged;

    /// <summary>
    /// The cast throws InvalidCastException if the call's captions object does not implement the
    /// internal interface that provides blocking and injection.
    /// </summary>
    private IClosedCaptionsInternal ClosedCaptions => (IClosedCaptionsInternal)_call.ClosedCaptions;

    /// <summary>
    /// Used as an async lock; its initial and maximum count are both 1.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomClosedCaptions" /> class.
    /// </summary>
    public CustomClosedCaptions(ICall call, IDeviceManager deviceManager, ISpeechTranslationRecognizer speechTranslationRecognizer)
    {
        _logger = Logging.LoggerFactory.CreateLogger<CustomClosedCaptions>();

        _call = call;
        _deviceManager = deviceManager;
        _speechTranslationRecognizer = speechTranslationRecognizer;

        // Only messages on the custom captions channel reach DataChannel_MessageReady.
        _call.DataChannel.RegisterMessageReadyEventHandlerForChannelId(CustomCaptionsDataChannel, DataChannel_MessageReady);
        _call.MutedChanged += Call_MutedChanged;
        _call.StateChanged += Call_StateChanged;

        _deviceManager.SelectedMicrophoneChanged += DeviceManager_SelectedMicrophoneChanged;
        ClosedCaptions.IsActiveChanged += ClosedCaptions_CaptionsActiveChanged;
        ClosedCaptions.SpokenLanguageChanged += ClosedCaptions_SpokenLanguageChanged;

        _speechTranslationRecognizer.IsActiveChanged += SpeechTranslationRecognizer_IsActiveChanged;
        _speechTranslationRecognizer.RecognizingSpeech += SpeechTranslationRecognizer_RecognizingSpeech;
        _speechTranslationRecognizer.RecognizedSpeech += SpeechTranslationRecognizer_RecognizedSpeech;
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// <inheritdoc cref="IDisposable.Dispose" />
    /// </summary>
    /// <returns><inheritdoc cref="IDisposable.Dispose" /></returns>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            // Handlers are detached before the recognizer is stopped, so events raised during
            // shutdown cannot re-run evaluation and start it again.
            IsEnabled = false;
            _call.DataChannel.UnregisterMessageReadyEventHandlerForChannelId(CustomCaptionsDataChannel, DataChannel_MessageReady);
            _call.MutedChanged -= Call_MutedChanged;
            _call.StateChanged -= Call_StateChanged;

            _deviceManager.SelectedMicrophoneChanged -= DeviceManager_SelectedMicrophoneChanged;
            ClosedCaptions.IsActiveChanged -= ClosedCaptions_CaptionsActiveChanged;
            ClosedCaptions.SpokenLanguageChanged -= ClosedCaptions_SpokenLanguageChanged;

            _speechTranslationRecognizer.IsActiveChanged -= SpeechTranslationRecognizer_IsActiveChanged;
            _speechTranslationRecognizer.RecognizingSpeech -= SpeechTranslationRecognizer_RecognizingSpeech;
            _speechTranslationRecognizer.RecognizedSpeech -= SpeechTranslationRecognizer_RecognizedSpeech;

            // The recognizer is stopped first if it is running, and only then closed.
            await StopSpeechRecognizer();
            await _speechTranslationRecognizer.CloseAsync().ConfigureAwait(false);

            _disposed = true;
        }
    }

    /// <inheritdoc />
    public async Task<bool> EnableAsync(string localSpokenLanguage)
    {
        // Null, blank, or any code that is not a key of the supported languages is rejected before
        // the lock is taken, and no state changes.
        if (string.IsNullOrWhiteSpace(localSpokenLanguage) || !SupportedLocalSpokenLanguages.ContainsKey(localSpokenLanguage))
        {
            _logger.LogError("Invalid localSpokenLanguage parameter in EnableAsync");
            return false;
        }

        try
        {
            await _objLock.WaitAsync();
            IsEnabled = true;
            LocalSpokenLanguage = localSpokenLanguage;
            // If evaluation throws, the catch clears IsEnabled, so the method returns false.
            await EvaluateSpeechRecognizerState();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Exception in EnableAsync");
            IsEnabled = false;
        }
        finally
        {
            _objLock.Release();
        }

        // Returns true only when evaluation finished without an exception.
        return IsEnabled;
    }

    /// <inheritdoc />
    public async Task DisableAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            IsEnabled = false;
            await EvaluateSpeechRecognizerState();
        }
        finally
        {
            _objLock.Release();
        }
    }

    private async Task EvaluateSpeechRecognizerState()
    {
        // When no microphone is selected the id becomes empty, which keeps the recognizer from
        // starting below.
        var microphoneId = _deviceManager.SelectedMicrophone?.Id ?? string.Empty;
        var recognitionLanguage = LocalSpokenLanguage;
        var targetLanguage = ClosedCaptions.SpokenLanguage;

        // Example: a local language of "de-DE" with a captions language of "en-US" requires the
        // recognizer, while "en-US" against "EN-us" does not, because the comparison ignores case.
        var speechRecognizerRequired = !string.IsNullOrWhiteSpace(recognitionLanguage)
            && !string.IsNullOrWhiteSpace(targetLanguage)
            && !string.Equals(recognitionLanguage, targetLanguage, StringComparison.OrdinalIgnoreCase);

        // Being active depends only on being enabled and on the two languages differing, so peers
        // keep blocking this user's captions even while the user is muted or has no microphone.
        await SetIsActive(IsEnabled && speechRecognizerRequired);

        // The recognizer runs only if, in addition, the call is unmuted, captions are on and a
        // microphone is selected; otherwise it is stopped.
        if (IsEnabled && !_call.IsMuted && ClosedCaptions.IsActive && !string.IsNullOrWhiteSpace(microphoneId) && speechRecognizerRequired)
            await StartSpeechRecognizer(microphoneId, recognitionLanguage, targetLanguage);
        else
            await StopSpeechRecognizer();
    }

    private async Task StartSpeechRecognizer(string microphoneId, string recognitionLanguage, string targetLanguage)
    {
        // The string != comparisons are ordinal, so a change in case alone also forces a restart.
        var needsRestart = microphoneId != _speechTranslationRecognizer.MicrophoneId
            || recognitionLanguage != _speechTranslationRecognizer.RecognitionLanguage
            || targetLanguage != _speechTranslationRecognizer.TargetLanguage;

        if (!_speechTranslationRecognizer.IsActive || needsRestart)
        {
            // When the recognizer is running with different settings, it is stopped before being
            // started with the new ones.
            if (_speechTranslationRecognizer.IsActive)
                await _speechTranslationRecognizer.StopContinuousRecognitionAsync();

            await _speechTranslationRecognizer.StartContinuousRecognitionAsync(microphoneId, recognitionLanguage, targetLanguage);
        }
    }

    private async Task StopSpeechRecognizer()
    {
        // Does nothing if the recognizer is already stopped.
        if (_speechTranslationRecognizer.IsActive)
            await _speechTranslationRecognizer.StopContinuousRecognitionAsync();
    }

    private async Task SetIsActive(bool isActive)
    {
        // Blocking, the peer notification and the event all happen once per transition, never on a
        // repeated value.
        if (isActive != IsActive)
        {
            IsActive = isActive;

            // Blocking the user's own id in the regular captions means the injected translated
            // captions appear in their place.
            if (IsActive)
                ClosedCaptions.BlockParticipantId(_call.UserId.Id);
            else
                ClosedCaptions.UnblockParticipantId(_call.UserId.Id);

            // Peers receive Enabled or Disabled and block or unblock this user's regular captions
            // to match.
            await SendCustomCaptionStateOverDataChannel();
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// This handler and the next three re-run evaluation, so mute, microphone and caption changes
    /// take effect at once.
    /// </summary>
    private async void Call_MutedChanged(object? sender, CallMutedChangedEventArgs e) =>
        await EvaluateSpeechRecognizerState();

    private async void Call_StateChanged(object? sender, CallStateChangedEventArgs e)
    {
        // On connect, active peers reply to the request with Enabled, so a participant who joins
        // late learns which senders to block.
        if (e.State == CallState.Connected)
            await SendCustomCaptionStateRequestOverDataChannel();
    }

    private async void DeviceManager_SelectedMicrophoneChanged(object? sender, EventArgs e) =>
        await EvaluateSpeechRecognizerState();

    private async void ClosedCaptions_CaptionsActiveChanged(object? sender, CaptionsActiveChangedEventArgs e) =>
        await EvaluateSpeechRecognizerState();

    private async void ClosedCaptions_SpokenLanguageChanged(object? sender, CaptionsLanguageChangedEventArgs e) =>
        await EvaluateSpeechRecognizerState();

    private async void DataChannel_MessageReady(object? sender, DataChannelMessageReadyEventArgs e)
    {
        try
        {
            // Malformed JSON throws here; the catch below logs it and the message is dropped.
            var dataChannelMessage = JsonSerializer.Deserialize<DataChannelMessage>(e.Message);

            switch (dataChannelMessage.Type)
            {
                case MessageType.Caption:
                    var customCaptionInfo = dataChannelMessage.Data.HasValue
                        ? JsonSerializer.Deserialize<CustomCaptionInfo>(dataChannelMessage.Data.Value)
                        : (CustomCaptionInfo?)null;
                    // A caption is injected only if its identifier's Id equals the data channel
                    // sender id (ordinal comparison); otherwise it is discarded.
                    if (customCaptionInfo.HasValue
                        && customCaptionInfo.Value.Identifier is { } captionIdentifier
                        && string.Equals(captionIdentifier.Id, e.SenderId, StringComparison.Ordinal))
                        await ClosedCaptions.InjectCustomCaption(customCaptionInfo.Value);

                    break;
            
                case MessageType.Enabled:
                    // A peer that turned custom captions on has its regular captions hidden here.
                    ClosedCaptions.BlockParticipantId(e.SenderId);
                    break;
                
                case MessageType.Disabled:
                    ClosedCaptions.UnblockParticipantId(e.SenderId);
                    break;
                
                case MessageType.StateRequest:
                    // Only active participants answer a state request; inactive ones send nothing.
                    if (IsActive)
                        await SendCustomCaptionStateOverDataChannel();
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any failure in parsing or injecting is logged and that single message is skipped.
            _logger.LogError(ex, $"Exception in {nameof(DataChannel_MessageReady)}");
        }
    }

    private void SpeechTranslationRecognizer_IsActiveChanged(object? sender, EventArgs e)
    {
        // Mirrors the recognizer's state and raises the event only when the value actually
        // changes.
        if (_speechTranslationRecognizer.IsActive != IsRecognizerActive)
        {
            IsRecognizerActive = _speechTranslationRecognizer.IsActive;
            IsRecognizerActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Interim recognition results are shown locally and broadcast with the Partial result type.
    /// </summary>
    private async void SpeechTranslationRecognizer_RecognizingSpeech(object? sender, TranslationRecognitionEventArgs e)
    {
        var customCaptionInfo = new CustomCaptionInfo(
            _call.UserId, 
            _call.DisplayName, 
            e.RecognizedLanguage, 
            e.RecognizedText, 
            CaptionResultType.Partial, 
            e.TranslatedLanguage, 
            e.TranslatedText, 
            e.Timestamp);
        
        await ClosedCaptions.InjectCustomCaption(customCaptionInfo);
        await SendCustomCaptionOverDataChannel(customCaptionInfo);
    }

    /// <summary>
    /// Completed results follow the same path as interim ones but are marked Final.
    /// </summary>
    private async void SpeechTranslationRecognizer_RecognizedSpeech(object? sender, TranslationRecognitionEventArgs e)
    {
        var customCaptionInfo = new CustomCaptionInfo(
            _call.UserId, 
            _call.DisplayName, 
            e.RecognizedLanguage, 
            e.RecognizedText, 
            CaptionResultType.Final, 
            e.TranslatedLanguage, 
            e.TranslatedText, 
            e.Timestamp);
        
        await ClosedCaptions.InjectCustomCaption(customCaptionInfo);
        await SendCustomCaptionOverDataChannel(customCaptionInfo);
    }

    private async Task SendCustomCaptionOverDataChannel(CustomCaptionInfo customCaptionInfo)
    {
        // The caption becomes a nested JSON element inside the envelope, and the whole envelope is
        // sent as one string.
        var jsonData = JsonSerializer.SerializeToElement(customCaptionInfo);
        var dataChannelMessage = new DataChannelMessage(MessageType.Caption, jsonData);
        
        await _call.DataChannel.SendMessageAsync(
            CustomCaptionsDataChannel, 
            JsonSerializer.Serialize(dataChannelMessage));
    }

    private async Task SendCustomCaptionStateOverDataChannel()
    {
        // State messages carry no Data; the meaning is in Type alone.
        var dataChannelMessage = new DataChannelMessage(IsActive ? MessageType.Enabled : MessageType.Disabled, null);
        
        await _call.DataChannel.SendMessageAsync(
            CustomCaptionsDataChannel, 
            JsonSerializer.Serialize(dataChannelMessage));
    }

    private async Task SendCustomCaptionStateRequestOverDataChannel()
    {
        var dataChannelMessage = new DataChannelMessage(MessageType.StateRequest, null);
        
        await _call.DataChannel.SendMessageAsync(
            CustomCaptionsDataChannel,
            JsonSerializer.Serialize(dataChannelMessage));
    }

    /// <summary>
    /// This is the single wire envelope for all four message kinds; Data is set only for captions.
    /// </summary>
    private record struct DataChannelMessage(MessageType Type, JsonElement? Data);

    /// <summary>
    /// With default serializer options these are written as numbers, so renumbering them would
    /// break communication with peers that use the old values.
    /// </summary>
    private enum MessageType
    {
        Caption = 0,
        Enabled = 1,
        Disabled = 2,
        StateRequest = 3
    }
}
