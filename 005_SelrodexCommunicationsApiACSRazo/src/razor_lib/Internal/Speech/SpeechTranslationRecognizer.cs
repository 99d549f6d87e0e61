using System.Collections.Concurrent;

using CommunityToolkit.Diagnostics;

using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Speech;

/// <summary>
/// Microsoft Cognitive Services Speech SDK wrapper.
/// </summary>
internal class SpeechTranslationRecognizer : ISpeechTranslationRecognizer, IAsyncDisposable
{
    private readonly ILogger<SpeechTranslationRecognizer> _logger;

    private readonly AcsModule _acsModule;
    private readonly string _region;
    private readonly TokenManager _tokenManager;
    private readonly ITimestampProvider _timestampProvider;

    private readonly DotNetObjectReference<SpeechTranslationRecognizer> _thisDotNetRef;
    private IJSObjectReference? _jsTranslationRecognizer;

    private bool _disposed;
    private bool _timestampSynchronized;

    /// <summary>
    /// Gets a value indicating whether the recognizer is active.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// Gets the microphone identifier.
    /// </summary>
    public string MicrophoneId { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the recognition language identifier.
    /// </summary>
    public string RecognitionLanguage { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the speech recognition output translation language identifier.
    /// </summary>
    public string TargetLanguage { get; private set; } = string.Empty;

    /// <summary>
    /// Occurs when the IsActive state has changed.
    /// </summary>
    public event EventHandler? IsActiveChanged;

    /// <summary>
    /// Occurs when the recognizer is actively recognizing speech.
    /// </summary>
    public event EventHandler<TranslationRecognitionEventArgs>? RecognizingSpeech;

    /// <summary>
    /// Occurs when a final recognition result has been received.
    /// </summary>
    public event EventHandler<TranslationRecognitionEventArgs>? RecognizedSpeech;

    /// <summary>
    /// Occurs when the recognizer is cancelled by the Speech service.
    /// </summary>
    public event EventHandler<TranslationCancellationEventArgs>? TranslationCancelled;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeechTranslationRecognizer"/> class.
    /// </summary>
    /// <param name="acsModule">The ACS module.</param>
    /// <param name="httpClient">An instance of <see cref="HttpClient"/> to request a Speech token.</param>
    /// <param name="requestUri">The request URI representing the Speech token service.</param>
    /// <param name="region">The Azure region of the Microsoft Speech service.</param>
    /// <param name="timestampProvider">An instance of <see cref="ITimestampProvider"/>. Instances are expected to be retrieved through DI.</param>
    public SpeechTranslationRecognizer(AcsModule acsModule, HttpClient httpClient, string requestUri, string region, ITimestampProvider timestampProvider)
        : this(acsModule, new TokenProvider(httpClient, requestUri), region, timestampProvider)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpeechTranslationRecognizer"/> class. This constructor is used for
    /// non-secure scenarios where the token is retrieved directly from the speech service instead of a token service.
    /// </summary>
    /// <param name="acsModule">The ACS module.</param>
    /// <param name="subscriptionKey">A unique Microsoft Speech subscription key.</param>
    /// <param name="region">The Azure region of the Microsoft Speech service.</param>
    /// <param name="timestampProvider">An instance of <see cref="ITimestampProvider"/>. Instances are expected to be retrieved through DI.</param>
    public SpeechTranslationRecognizer(AcsModule acsModule, string subscriptionKey, string region, ITimestampProvider timestampProvider)
        : this(acsModule, new InsecureTokenProvider(subscriptionKey, region), region, timestampProvider)
    {
    }

    private SpeechTranslationRecognizer(AcsModule acsModule, ITokenProvider tokenProvider, string region, ITimestampProvider timestampProvider)
    {
        _logger = Logging.LoggerFactory.CreateLogger<SpeechTranslationRecognizer>();

        _acsModule = acsModule;
        _region = region;
        _tokenManager = new TokenManager(tokenProvider, RenewTokenDuration);
        _timestampProvider = timestampProvider;

        _thisDotNetRef = DotNetObjectReference.Create<SpeechTranslationRecognizer>(this);
        _tokenManager.TokenRenewed += TokenManager_TokenRenewed;
    }

    /// <summary>
    /// Disposes the recognizer.
    /// </summary>
    /// <returns>A <see cref="Task"/> that represents the asynchronous dispose operation.</returns>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Core asynchronous cleanup during disposing.
    /// </summary>
    /// <returns>A <see cref="Task"/> that represents the asynchronous dispose operation.</returns>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (!_disposed)
        {
            _tokenManager.TokenRenewed -= TokenManager_TokenRenewed;
            await _tokenManager.StopAsync();
            _tokenManager.Dispose();

            await CleanupTranslationRecognizerInternalAsync();

            _thisDotNetRef.Dispose();
            _disposed = true;
        }
    }

    // Creates and initializes a RecognitionService recognizer object if necessary.
    // Starts speech translation recognition.
    // Throws an exception if initialization or recognition fails.
    /// <summary>
    /// Starts continuous speech recognition.
    /// </summary>
    /// <param name="microphoneId">The microphone identifier.</param>
    /// <param name="recognitionLanguage">The recognition language setting.</param>
    /// <param name="targetLanguage">The speech recognition output translation language setting.</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous start recognition operation.</returns>
    public async Task StartContinuousRecognitionAsync(string microphoneId, string recognitionLanguage, string targetLanguage)
    {
        var isActiveChanged = false;

        // This workaround is used to support both the old format of the device identifer
        // (just a plain device identifier) and the new format (microphone:device identifier).
        microphoneId = microphoneId.Replace("microphone:", string.Empty);

        try
        {
            await _objLock.WaitAsync();

            if (!IsActive)
            {
                // Request an authorization token from the token provider.
                if (!await _tokenManager.StartAsync())
                {
                    return;
                }

                // Only synchronize the timestamp once before starting translation recognition.
                if (_timestampProvider.SynchronizationEnabled && !_timestampSynchronized)
                {
                    await _timestampProvider.SynchronizeAsync(CancellationToken.None);
                    _timestampSynchronized = true;
                }

                // Create the JS Translation Recognizer instance only if it is not already created or if
                // any state has changed.
                if (_jsTranslationRecognizer is null
                    || microphoneId != MicrophoneId
                    || recognitionLanguage != RecognitionLanguage
                    || targetLanguage != TargetLanguage)
                {
                    await CleanupTranslationRecognizerInternalAsync();
                    await CreateTranslationRecognizerInternalAsync(_tokenManager.AuthorizationToken!, _region, microphoneId, recognitionLanguage, targetLanguage);
                }

                // Start the continuous recognition session.
                if (!await StartContinuousRecognitionInternalAsync())
                {
                    return;
                }

                MicrophoneId = microphoneId;
                RecognitionLanguage = recognitionLanguage;
                TargetLanguage = targetLanguage;

                IsActive = true;
                isActiveChanged = true;
            }
            else
            {
                _logger.LogWarning("{FunctionName}: Continuous Recognition is already active. [MicrophoneId: {MicrophoneId}, RecognitionLanguage: {RecognitionLanguage}, TargetLanguage: {TargetLanguage}]",
                    nameof(StartContinuousRecognitionAsync), MicrophoneId, RecognitionLanguage, TargetLanguage);
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (isActiveChanged)
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Stops continuous speech recognition.
    /// </summary>
    /// <returns>A <see cref="Task"/> representing the asynchronous stop recognition operation.</returns>
    public async Task StopContinuousRecognitionAsync()
    {
        var isActiveChanged = false;

        try
        {
            await _objLock.WaitAsync();

            if (IsActive)
            {
                // Stop the continuous recognition session.
                if (!await StopContinuousRecognitionInternalAsync())
                {
                    return;
                }

                IsActive = false;
                isActiveChanged = true;
            }
            else
            {
                _logger.LogWarning("{FunctionName}: Continuous Recognition is already stopped.",
                    nameof(StopContinuousRecognitionAsync));
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (isActiveChanged)
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Event raised from the JavaScript callback during the recognizing session phase.
    /// </summary>
    /// <param name="translatedLanguage">The translated language.</param>
    /// <param name="recognizedText">The recognized text.</param>
    /// <param name="translatedText">The translated text.</param>
    [JSInvokable]
    public void OnRecognizing(string translatedLanguage, string recognizedText, string translatedText)
    {
        if (_currentPhraseTimestamp == DateTimeOffset.MinValue)
        {
            _currentPhraseTimestamp = _timestampProvider.UtcNow;
        }

        RecognizingSpeech?.Invoke(this, new TranslationRecognitionEventArgs(RecognitionLanguage, recognizedText, translatedLanguage, translatedText, _currentPhraseTimestamp));
    }

    /// <summary>
    /// Event raised from the JavaScript callback during the recognized session phase.
    /// </summary>
    /// <param name="translatedLanguage">The translated language.</param>
    /// <param name="recognizedText">The recognized text.</param>
    /// <param name="translatedText">The translated text.</param>
    [JSInvokable]
    public void OnRecognized(string translatedLanguage, string recognizedText, string translatedText)
    {
        if (_currentPhraseTimestamp == DateTimeOffset.MinValue)
        {
            _currentPhraseTimestamp = _timestampProvider.UtcNow;
        }

        RecognizedSpeech?.Invoke(this, new TranslationRecognitionEventArgs(RecognitionLanguage, recognizedText, translatedLanguage, translatedText, _currentPhraseTimestamp));

        _currentPhraseTimestamp = DateTimeOffset.MinValue;
    }

    /// <summary>
    /// Event raised from the JavaScript callback when the recognition is cancelled.
    /// </summary>
    /// <param name="errorCode">The <see cref="CancellationErrorCode"/>.</param>
    [JSInvokable]
    public async void OnCancelled(CancellationErrorCode errorCode)
    {
        _logger.LogDebug("{FunctionName}: errorCode: {ErrorCode}", nameof(OnCancelled), errorCode);
        if (errorCode != CancellationErrorCode.NoError)
        {
            // Cleanup the recognizer on error.
            await CleanupTranslationRecognizerInternalAsync();

            // Update IsActive state.
            var isActiveChanged = false;
            try
            {
                await _objLock.WaitAsync();

                if (IsActive)
                {
                    MicrophoneId = string.Empty;
                    RecognitionLanguage = string.Empty;
                    TargetLanguage = string.Empty;

                    IsActive = false;
                    isActiveChanged = true;
                }
            }
            finally
            {
                _objLock.Release();
            }

            // Raise the IsActiveChanged event if necessary.
            if (isActiveChanged)
            {
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }

            TranslationCancelled?.Invoke(this, new TranslationCancellationEventArgs(errorCode));
        }
    }

    /// <summary>
    /// Close the speech recognizer.
    /// </summary>
    /// <returns>A <see cref="Task"/> representing the asynchronous close operation.</returns>
    public async Task CloseAsync()
    {
        await DisposeAsync().ConfigureAwait(false);
    }

    private static readonly TimeSpan RenewTokenDuration = TimeSpan.FromMinutes(9);

    private readonly SemaphoreSlim _objLock = new(1, 1);

    private DateTimeOffset _currentPhraseTimestamp = DateTimeOffset.MinValue;

    private async void TokenManager_TokenRenewed(object? sender, EventArgs e)
    {
        await SetAuthorizationTokenInternalAsync(_tokenManager.AuthorizationToken!);
    }

    private async Task CreateTranslationRecognizerInternalAsync(string authorizationToken, string region, string microphoneId, string recognitionLanguage, string targetLanguage)
    {
        if (_jsTranslationRecognizer == null)
        {
            // Check all the required values.
            if (string.IsNullOrWhiteSpace(authorizationToken) || string.IsNullOrWhiteSpace(region)
                || string.IsNullOrWhiteSpace(microphoneId)
                || string.IsNullOrWhiteSpace(recognitionLanguage) || string.IsNullOrWhiteSpace(targetLanguage))
            {
                _logger.LogWarning("{MethodName}: Invalid parameters.", nameof(CreateTranslationRecognizerInternalAsync));
            }
            else
            {
                try
                {
                    // Create the js <see cref="RecognitionService"/>.
                    _jsTranslationRecognizer = await _acsModule.InvokeAsync<IJSObjectReference>("createTranslationRecognizer",
                        authorizationToken, region, microphoneId, recognitionLanguage, targetLanguage,
                        _thisDotNetRef, nameof(OnRecognizing), nameof(OnRecognized), nameof(OnCancelled));
                }
                catch (JSException ex)
                {
                    _logger.LogError(ex, "Exception in {MethodName}", nameof(CreateTranslationRecognizerInternalAsync));
                }
            }
        }
    }

    private async Task CleanupTranslationRecognizerInternalAsync()
    {
        if (_jsTranslationRecognizer != null)
        {
            try
            {
                await _acsModule.InvokeVoidAsync("closeTranslationRecognizer", _jsTranslationRecognizer);
                await _jsTranslationRecognizer.DisposeAsync().ConfigureAwait(false);
                _jsTranslationRecognizer = null;
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in {MethodName}", nameof(CleanupTranslationRecognizerInternalAsync));
            }
        }
    }

    private async Task<bool> StartContinuousRecognitionInternalAsync()
    {
        var started = false;

        if (_jsTranslationRecognizer != null)
        {
            try
            {
                await _acsModule.InvokeVoidAsync("startContinuousRecognition", _jsTranslationRecognizer);
                started = true;
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in {MethodName}", nameof(StartContinuousRecognitionInternalAsync));
            }
        }

        return started;
    }

    private async Task<bool> StopContinuousRecognitionInternalAsync()
    {
        var stopped = false;

        if (_jsTranslationRecognizer != null)
        {
            try
            {
                await _acsModule.InvokeVoidAsync("stopContinuousRecognition", _jsTranslationRecognizer);
                stopped = true;
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in {MethodName}", nameof(StopContinuousRecognitionInternalAsync));
            }
        }

        return stopped;
    }

    private async Task SetAuthorizationTokenInternalAsync(string authorizationToken)
    {
        if (_jsTranslationRecognizer != null)
        {
            try
            {
                await _acsModule.InvokeVoidAsync("setAuthorizationToken", _jsTranslationRecognizer, authorizationToken);
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, "Exception in {MethodName}", nameof(SetAuthorizationTokenInternalAsync));
            }
        }
    }
}
