/*
 * Bridges a call's JavaScript closed-captions feature object to .NET events. InitializeAsync
 * fetches the feature, reads its languages and active flag, seeds a participant display-name map,
 * and then registers JS callbacks that reach the [JSInvokable] handlers through one shared
 * DotNetObjectReference. Subscriber tokens are tracked under a semaphore, so captions start with
 * the first subscriber and stop when the last one leaves. Captions, whether from JS or injected,
 * go through ProcessCaptionsReceived, which deduplicates text, optionally translates final results
 * locally and fills blank display names before raising CaptionsReceived. When a translation HTTP
 * client is supplied, the caption language becomes a local setting instead of being sent to JS.
 */
using System.Collections.Concurrent;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions.Models;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;

    /// <summary>
    /// InitializeAsync has to complete before the language setters, start/stop and JS handlers do
    /// anything, because they all return early while _jsClosedCaptionsFeature is null.
    /// </summary>
    internal class ClosedCaptions : IClosedCaptionsInternal
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>
        /// _acsModule invokes module functions and reads JS properties, _jsCall is the JS call
        /// object handed to getClosedCaptionsFeature, and _call supplies the remote participants,
        /// the local user id and the participant-update event.
        /// </summary>
        private readonly AcsModule _acsModule;
        private readonly IJSObjectReference _jsCall;
        private readonly ICall _call;

        /// <summary>
        /// Non-null only when the constructor receives an HTTP client. Its presence switches
        /// InitializeAsync, SetCaptionLanguageAsync, AddCallbacks and UpdateIsTranslationActive
        /// into local-translation mode.
        /// </summary>
        private readonly CaptionTranslator? _captionTranslator;

        /// <summary>
        /// One reference is passed to every JS callback registration so JS can call the handlers
        /// below. It is disposed only after those registrations are removed.
        /// </summary>
        private readonly DotNetObjectReference<ClosedCaptions> _thisDotNetRef;
        /// <summary>
        /// Remains null if InitializeAsync has not run or JS returned no feature. Almost every
        /// method checks it and returns early when it is null.
        /// </summary>
        private IJSObjectReference? _jsClosedCaptionsFeature;

        #region External Callbacks

        /// <summary>
        /// Every event is raised synchronously inside the method that detected the change, so
        /// handlers run before that method continues.
        /// </summary>
        public event EventHandler<CaptionsReceivedEventArgs>? CaptionsReceived;
        public event EventHandler<CaptionsLanguageChangedEventArgs>? CaptionLanguageChanged;
        public event EventHandler<CaptionsActiveChangedEventArgs>? IsActiveChanged;

        public event EventHandler<CaptionsLanguageChangedEventArgs>? SpokenLanguageChanged;
        public event EventHandler? SupportedCaptionLanguagesChanged;
        public event EventHandler? SupportedSpokenLanguagesChanged;

        #endregion

        #region IClosedCaptions

        public bool IsActive { get; private set; }
        /// <summary>
        /// Written only by UpdateIsTranslationActive. It decides whether final captions are sent to
        /// the local translator.
        /// </summary>
        public bool IsTranslationActive { get; private set; }

        /// <summary>
        /// In translator mode an empty value means there is no translation target. It starts empty
        /// there and is never read from JS.
        /// </summary>
        public string CaptionLanguage { get; private set; } = string.Empty;
        public string Kind { get; private set; } = string.Empty;
        public string SpokenLanguage { get; private set; } = string.Empty;

        /// <summary>
        /// Without a translator, the JS list is turned into a case-insensitive dictionary that maps
        /// each code to itself, e.g. ["en-us"] becomes {"en-us":"en-us"}, so "EN-US" also matches.
        /// </summary>
        public IReadOnlyDictionary<string, string> SupportedCaptionLanguages { get; private set; } = new Dictionary<string, string>();
        public IReadOnlyCollection<string> SupportedSpokenLanguages => _supportedSpokenLanguages;

        #endregion

        /// <summary>
        /// Keyed by the JS event name, with the handle returned by registration as the value.
        /// RemoveCallbacks passes both back to unregister and then disposes the handle. Because
        /// Dictionary.Add throws on a duplicate key, AddCallbacks can run only once per removal
        /// cycle.
        /// </summary>
        private readonly Dictionary<string, IJSObjectReference> _jsCallCallbacks = new();

        /// <summary>
        /// Tokens of registered consumers. Captions are started for the first token and stopped
        /// when the set becomes empty.
        /// </summary>
        private readonly HashSet<string> _subscribers = new();
        /// <summary>
        /// Ids whose JS-delivered captions are dropped in OnCaptionsReceived. InjectCustomCaption
        /// does not consult this set.
        /// </summary>
        private readonly HashSet<string> _disabledCaptionsParticipantIds = new();

        /// <summary>
        /// Participant id mapped to the last recorded display name. It is used only as a fallback
        /// when a caption arrives with a blank name.
        /// </summary>
        private readonly Dictionary<string, string> _participants = new();

        // For multithreading
        private readonly SemaphoreSlim _objLock = new(1, 1);

        // Internal
        private HashSet<string> _supportedSpokenLanguages = new();

        /// <summary>
        /// Set at the start of disposal so a second dispose does nothing and the JS handlers stop
        /// acting.
        /// </summary>
        private bool _disposed;

        #region Internal
        // Internal initialize
        public ClosedCaptions(AcsModule acsModule, IJSObjectReference jsCall, ICall call,
            HttpClient? captionTranslationHttpClient = null)
        {
            // Logging.LoggerFactory must be assigned before any instance is built, because a null
            // factory makes this call throw.
            _logger = Logging.LoggerFactory!.CreateLogger<ClosedCaptions>();
            _acsModule = acsModule;
            _jsCall = jsCall;
            _thisDotNetRef = DotNetObjectReference.Create(this);
            _call = call;
            if (captionTranslationHttpClient is not null)
                _captionTranslator = new CaptionTranslator(captionTranslationHttpClient);
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is set before awaiting so handlers that fire during removal return early.
        /// Callbacks are removed before the .NET reference is disposed so JS no longer targets a
        /// disposed reference.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                _disposed = true;

                await RemoveCallbacks();

                _thisDotNetRef.Dispose();
            }
        }

        public async Task InitializeAsync()
        {
            // If JS returns no feature, only the participant map is seeded and the
            // participant-update handler is attached below.
            _jsClosedCaptionsFeature = await _acsModule.InvokeAsync<IJSObjectReference>("getClosedCaptionsFeature", _jsCall);
            if (_jsClosedCaptionsFeature is not null)
            {
                var spokenLang = await _acsModule.GetPropertyAsync<string>(_jsClosedCaptionsFeature, "activeSpokenLanguage");
                SpokenLanguage = spokenLang ?? string.Empty;

                var kind = await _acsModule.GetPropertyAsync<string>(_jsClosedCaptionsFeature, "kind");
                Kind = kind ?? string.Empty;

                IsActive = await _acsModule.GetPropertyAsync<bool>(_jsClosedCaptionsFeature, "isCaptionsFeatureActive");

                // In translator mode the fixed translation table replaces the JS caption list and
                // the target starts empty, so translation stays off until SetCaptionLanguageAsync
                // picks a language.
                if (_captionTranslator is not null)
                {
                    SupportedCaptionLanguages = SupportedLanguages.TranslationLanguages;
                    CaptionLanguage = string.Empty;
                }
                else
                {
                    var supportedCaptionLanguages = await _acsModule.GetPropertyAsync<string[]>(_jsClosedCaptionsFeature, "supportedCaptionLanguages");
                    if (supportedCaptionLanguages != null)
                        SupportedCaptionLanguages = supportedCaptionLanguages.ToDictionary(x=>x, x=>x, StringComparer.OrdinalIgnoreCase);

                    var captionLang = await _acsModule.GetPropertyAsync<string>(_jsClosedCaptionsFeature, "activeCaptionLanguage");
                    CaptionLanguage = captionLang ?? string.Empty;
                }

                var supportedSpokenLanguages = await _acsModule.GetPropertyAsync<string[]>(_jsClosedCaptionsFeature, "supportedSpokenLanguages");
                if (supportedSpokenLanguages != null)
                    _supportedSpokenLanguages = supportedSpokenLanguages.ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Both list-changed events fire whenever the feature exists, even if JS returned
                // null lists. The language events fire only for non-blank values.
                SupportedCaptionLanguagesChanged?.Invoke(this, EventArgs.Empty);
                SupportedSpokenLanguagesChanged?.Invoke(this, EventArgs.Empty);

                if (!string.IsNullOrWhiteSpace(SpokenLanguage))
                    SpokenLanguageChanged?.Invoke(this, new(SpokenLanguage));

                if (!string.IsNullOrWhiteSpace(CaptionLanguage))
                    CaptionLanguageChanged?.Invoke(this, new(CaptionLanguage));
            }

            // Initial value
            foreach (var remoteParticipant in _call.RemoteParticipants.Values)
            {
                // Seeds the map with participants already in the call whose names are non-empty.
                // Later arrivals are recorded through RemoteParticipantsUpdated once AddCallbacks
                // subscribes.
                if (!string.IsNullOrEmpty(remoteParticipant.DisplayName))
                    _participants[remoteParticipant.Id] = remoteParticipant.DisplayName;
            }

            // Registration comes last so the first JS callback sees the languages and participant
            // map already populated.
            await AddCallbacks();
        }

        /// <summary>
        /// Returns false for a token that is already registered. The first token while IsActive is
        /// false calls StartAsync, and on failure the token is removed so a retry can start again.
        /// IsActive changes only when JS reports it through OnCaptionsActiveChanged, not when
        /// StartAsync succeeds.
        /// </summary>
        public async Task<bool> RegisterSubscriberAsync(string token, string? spokenLanguage = null)
        {
            if (_subscribers.Contains(token))
            {
                _logger.LogWarning("Subscriber already registered, token={token}", token);
                return false;
            }

            var success = false;
            try
            {
                // Serializes changes to the subscriber set with the start and stop calls they
                // trigger.
                await _objLock.WaitAsync();

                // Add the subscriber to the hashset
                _subscribers.Add(token);

                // If transcriptions are not active then start them
                success = IsActive || await StartAsync(spokenLanguage);
                // Rolling back keeps the set empty after a failed start, so the next registration
                // attempts StartAsync again.
                if (!success)
                    _subscribers.Remove(token);
            }
            finally
            {
                _objLock.Release();
            }

            return success;
        }

        /// <summary>
        /// Only removal of the last token stops captions. StopAsync logs its own JS errors, so the
        /// token stays removed even if stopping fails.
        /// </summary>
        public async Task UnregisterSubscriberAsync(string token)
        {
            if (!_subscribers.Contains(token))
            {
                _logger.LogWarning("Subscriber already unregistered, token={token}", token);
                return;
            }

            try
            {
                await _objLock.WaitAsync();
                // Remove the subscriber from the hashset
                _subscribers.Remove(token);

                // If there are no more subscribers left then stop transcriptions
                if (!_subscribers.Any())
                {
                    await StopAsync();
                }
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// In translator mode, an empty value always clears the target, while any other value must
        /// be a key of SupportedCaptionLanguages. For example, with CaptionLanguage "fr", a call
        /// with a supported "de" sets the language, recomputes the translation flag and raises the
        /// event, and a repeated "de" does nothing. Without a translator the value is only
        /// forwarded to JS.
        /// </summary>
        public async Task SetCaptionLanguageAsync(string language)
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            // Null is turned into empty, which in translator mode clears the target and skips the
            // ContainsKey lookup.
            language ??= string.Empty;

            //
            // If Captions Translations is enabled, the caption language is handled locally. Unsupported languages are ignored.
            // 
            if(_captionTranslator is not null)
            {
                if (!string.IsNullOrEmpty(language) && 
                    !SupportedCaptionLanguages.ContainsKey(language))
                {
                    _logger.LogWarning("{language} not supported. Request ignored by {methodName}.", language, nameof(SetCaptionLanguageAsync));
                    return;
                }
                if(language != CaptionLanguage)
                {
                    CaptionLanguage = language;
                    // The flag is recomputed before the event is raised, so handlers observe the
                    // new IsTranslationActive.
                    UpdateIsTranslationActive();
                    CaptionLanguageChanged?.Invoke(this, new(CaptionLanguage));
                }
                return;
            }

            try
            {
                // CaptionLanguage is not updated here. OnCaptionLanguageChanged updates it when JS
                // reports the change.
                await _jsClosedCaptionsFeature.InvokeVoidAsync("setCaptionLanguage", language);
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(SetCaptionLanguageAsync)}");
            }
        }

        /// <summary>
        /// SpokenLanguage and the translation flag change only later, when JS raises
        /// SpokenLanguageChanged and OnSpokenLanguageChanged reads the new value.
        /// </summary>
        public async Task SetSpokenLanguageAsync(string language)
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            try
            {
                await _jsClosedCaptionsFeature.InvokeVoidAsync("setSpokenLanguage", language);
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(SetSpokenLanguageAsync)}");
            }
        }

        // This allows a custom captioning solution to inject captions into ACS,
        // as ACS does not provide a solution by default.
        public async Task InjectCustomCaption(CustomCaptionInfo customCaptionInfo)
        {
            // Injected captions are silently dropped while captions are inactive. The recognized
            // text takes the spoken role and the translated text the secondary role, so identical
            // texts collapse into a single caption.
            if (IsActive)
            {
                var recCaption = new Caption(false, customCaptionInfo.RecognizedLanguage, CaptionSource.CustomRecognized, customCaptionInfo.RecognizedText);
                var transCaption = new Caption(false, customCaptionInfo.TranslatedLanguage, CaptionSource.CustomTranslated, customCaptionInfo.TranslatedText);
                await ProcessCaptionsReceived(customCaptionInfo.Identifier,
                    customCaptionInfo.DisplayName,
                    recCaption,
                    transCaption,
                    customCaptionInfo.ResultType,
                    customCaptionInfo.Timestamp);
            }
        }

        /// <summary>
        /// Blocking an id twice, or unblocking an id that was never blocked, has no effect because
        /// the set ignores both.
        /// </summary>
        public void BlockParticipantId(string participantId)
        {
            _disabledCaptionsParticipantIds.Add(participantId);
        }

        public void UnblockParticipantId(string participantId)
        {
            _disabledCaptionsParticipantIds.Remove(participantId);
        }

        /// <summary>
        /// The method name must match the nameof passed in AddCallbacks. The flag is re-read from
        /// JS instead of taken from an event payload, and the event is raised only when the value
        /// actually differs.
        /// </summary>
        [JSInvokable]
        public async Task OnCaptionsActiveChanged()
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            try
            {
                var value = await _acsModule.GetPropertyAsync<bool>(_jsClosedCaptionsFeature, "isCaptionsFeatureActive");
                if (value != IsActive)
                {
                    IsActive = value;
                    IsActiveChanged?.Invoke(this, new(IsActive));
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(OnCaptionsActiveChanged)}");
            }
        }

        [JSInvokable]
        public async Task OnCaptionsReceived(CaptionInfoInternal captionInfo)
        {
            // The block check comes first, so a blocked participant's caption costs no conversion
            // or translation.
            if (_disabledCaptionsParticipantIds.Contains(captionInfo.Identifier.Id))
                return;

            var identifier = new CommunicationIdentifier(captionInfo.Identifier.Kind, captionInfo.Identifier.Id);
            var spokenCaption = new Caption(false, captionInfo.SpokenLanguage, CaptionSource.AcsSpoken, captionInfo.SpokenText);
            var secondaryCaption = new Caption(false, captionInfo.CaptionLanguage, CaptionSource.AcsCaption, captionInfo.CaptionText);
            // Matching ignores case, e.g. "final" becomes Final. Anything unrecognized becomes
            // Unknown.
            var resultType = ConvertStringToCaptionResultType(captionInfo.ResultType);
            await ProcessCaptionsReceived(identifier,
                captionInfo.DisplayName,
                spokenCaption,
                secondaryCaption,
                resultType,
                captionInfo.Timestamp);
        }

        /// <summary>
        /// This is registered only when there is no translator, so in translator mode JS never
        /// overwrites the locally chosen CaptionLanguage.
        /// </summary>
        [JSInvokable]
        public async Task OnCaptionLanguageChanged()
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            try
            {
                var language = await _acsModule.GetPropertyAsync<string>(_jsClosedCaptionsFeature, "activeCaptionLanguage");
                if (language != CaptionLanguage)
                {
                    CaptionLanguage = language;
                    CaptionLanguageChanged?.Invoke(this, new(CaptionLanguage));
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(OnCaptionLanguageChanged)}");
            }
        }

        /// <summary>
        /// The translation flag is recomputed before the event is raised, because the spoken
        /// language is one of its inputs.
        /// </summary>
        [JSInvokable]
        public async Task OnSpokenLanguageChanged()
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            try
            {
                var language = await _acsModule.GetPropertyAsync<string>(_jsClosedCaptionsFeature, "activeSpokenLanguage");
                if (language != SpokenLanguage)
                {
                    SpokenLanguage = language;
                    UpdateIsTranslationActive();
                    SpokenLanguageChanged?.Invoke(this, new(SpokenLanguage));
                }
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(OnSpokenLanguageChanged)}");
            }
        }

        #region Private Functions
        /// <summary>
        /// The spoken language is sent as an options object only when it is non-blank. Success
        /// means only that the JS call did not throw. IsActive is not touched here.
        /// </summary>
        private async Task<bool> StartAsync(string? spokenLanguage = null)
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return false;

            var success = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(spokenLanguage))
                    await _jsClosedCaptionsFeature.InvokeVoidAsync("startCaptions", new { spokenLanguage });
                else
                    await _jsClosedCaptionsFeature.InvokeVoidAsync("startCaptions");

                success = true;
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(StartAsync)}");
            }

            return success;
        }

        /// <summary>
        /// JS errors are logged and swallowed, so callers cannot tell whether stopping succeeded.
        /// </summary>
        private async Task StopAsync()
        {
            if (_disposed || _jsClosedCaptionsFeature is null)
                return;

            try
            {
                await _jsClosedCaptionsFeature.InvokeVoidAsync("stopCaptions");
            }
            catch (JSException ex)
            {
                _logger.LogError(ex, $"Exception in {nameof(StopAsync)}");
            }
        }

        /// <summary>
        /// Registers four JS callbacks without a translator and three with one. CaptionsReceived
        /// goes through a dedicated module function instead of AddCallbackAsync. The keys stored
        /// are the JS event names that RemoveCallbacks passes back.
        /// </summary>
        private async Task AddCallbacks()
        {
            if (_jsClosedCaptionsFeature is not null)
            {
                // Subscribe to event change event
                var callCallback = await _acsModule.AddCallbackAsync<ClosedCaptions>(
                    _jsClosedCaptionsFeature,
                    "CaptionsActiveChanged",
                    _thisDotNetRef,
                    nameof(OnCaptionsActiveChanged),
                    true);
                _jsCallCallbacks.Add("CaptionsActiveChanged", callCallback);

                if (_captionTranslator is null)
                {
                    // With captions translation the caption language is handled locally, so there is no need to subscribe to the event.
                    var callCallback3 = await _acsModule.AddCallbackAsync<ClosedCaptions>(
                        _jsClosedCaptionsFeature,
                        "CaptionLanguageChanged",
                        _thisDotNetRef,
                        nameof(OnCaptionLanguageChanged),
                        true);
                    _jsCallCallbacks.Add("CaptionLanguageChanged", callCallback3);
                }

                var callCallback4 = await _acsModule.AddCallbackAsync<ClosedCaptions>(
                    _jsClosedCaptionsFeature,
                    "SpokenLanguageChanged",
                    _thisDotNetRef,
                    nameof(OnSpokenLanguageChanged),
                    true);
                _jsCallCallbacks.Add("SpokenLanguageChanged", callCallback4);

                var callCallback5 = await _acsModule.InvokeAsync<IJSObjectReference>(
                    "addClosedCaptionsReceivedCallback",
                    _jsClosedCaptionsFeature,
                    "CaptionsReceived",
                    _thisDotNetRef,
                    nameof(OnCaptionsReceived));
                _jsCallCallbacks.Add("CaptionsReceived", callCallback5);
            }

            // Add event handlers to track remote participant display name changes
            _call.RemoteParticipantsUpdated += Call_RemoteParticipantsUpdated;
        }

        /// <summary>
        /// Each handle is unregistered and then disposed. Clearing the dictionary afterward would
        /// allow a later AddCallbacks without duplicate-key errors.
        /// </summary>
        private async Task RemoveCallbacks()
        {
            if (_jsClosedCaptionsFeature is not null)
            {
                foreach (var (jsFunction, jsCallback) in _jsCallCallbacks)
                {
                    await _acsModule.RemoveCallbackAsync(_jsClosedCaptionsFeature, jsFunction, jsCallback);
                    await jsCallback.DisposeAsync();
                }
                _jsCallCallbacks.Clear();
            }

            // Remove event handlers to track remote participant display name changes
            _call.RemoteParticipantsUpdated -= Call_RemoteParticipantsUpdated;
        }
        #endregion

        #region Event Handlers
        // Keep track of remote participant display names because 
        // sometimes the captions feature gets in before we know the display name
        private void Call_RemoteParticipantsUpdated(object? sender, RemoteParticipantsUpdatedEventArgs e)
        {
            // Each added participant's name is recorded even if it is empty, and the participant's
            // later name changes are followed. Removed participants are only unsubscribed, so
            // their map entries stay available as a fallback for late captions.
            foreach (var addedPart in e.Added)
            {
                addedPart.DisplayNameChanged += RemoteParticipant_DisplayNameChanged;
                _participants[addedPart.Id] = addedPart.DisplayName;
            }

            foreach (var removedPart in e.Removed)
            {
                removedPart.DisplayNameChanged -= RemoteParticipant_DisplayNameChanged;
            }
        }

        private void RemoteParticipant_DisplayNameChanged(object? sender, DisplayNameChangedEventArgs e)
        {
            // Only non-empty names overwrite an entry, so a blank update never erases a name
            // already known.
            if (sender is IRemoteParticipant rp && !string.IsNullOrEmpty(rp.DisplayName))
            {
                _participants[rp.Id] = rp.DisplayName;
            }
        }

        /// <summary>
        /// Given spoken "hello" and secondary "hello", only the spoken caption is sent. If the
        /// result is Final and translation is active with target "fr", a translated caption is
        /// appended, giving two. The timestamp is passed as DateTimeOffset.DateTime, which keeps
        /// the clock time and drops the offset.
        /// </summary>
        private async Task ProcessCaptionsReceived(CommunicationIdentifier identifier, string displayName, Caption spokenCaption, Caption secondaryCaption, CaptionResultType resultType, DateTimeOffset timestamp)
        {
            // Both captions must report IsValid. Otherwise nothing is raised and only an error is
            // logged.
            if (_disposed || _jsClosedCaptionsFeature is null || !spokenCaption.IsValid || !secondaryCaption.IsValid)
            {
                _logger.LogError("Invalid parameters passed to ProcessCaptionsReceived");
                return;
            }

            var captions = new List<Caption>() { spokenCaption };

            // if caption and spoken are the same, just add one to avoid duplicate captions being sent to clients
            if (spokenCaption.Text != secondaryCaption.Text)
            {
                captions.Add(secondaryCaption);
            }

            // Partial and unknown results are never translated. Only Final results are translated,
            // and only while IsTranslationActive is true.
            if (resultType == CaptionResultType.Final && IsTranslationActive)
            {
                var translatedCaption = await LocallyTranslateCaption(spokenCaption, secondaryCaption);
                if (translatedCaption.HasValue && translatedCaption.Value.IsValid)
                    captions.Add(translatedCaption.Value);
            }

            // A caption counts as local when its speaker id equals the call's own user id.
            var isLocal = identifier.Id == _call.UserId.Id;

            // ACS provides an empty display name sometimes (rare)
            if (string.IsNullOrWhiteSpace(displayName) && 
                _participants.TryGetValue(identifier.Id, out string? displayNameLookup) && 
                !string.IsNullOrWhiteSpace(displayNameLookup))
            {
                displayName = displayNameLookup;
            }

            CaptionsReceived?.Invoke(this, new(captions, displayName, identifier, isLocal, resultType, timestamp.DateTime));
        }

        /// <summary>
        /// Translation is on only when a translator exists, both languages are non-blank, and the
        /// spoken language maps to a non-blank translation code that differs from CaptionLanguage.
        /// If the spoken language maps to the same code as the target, no translation happens.
        /// </summary>
        private void UpdateIsTranslationActive()
        {
            var spokenCaptionLanguage = Language.MapSpeechLanguageCodeToTranslationCode(SpokenLanguage);
            var isTranslationActive =
                _captionTranslator != null
                && !string.IsNullOrWhiteSpace(CaptionLanguage)
                && !string.IsNullOrWhiteSpace(SpokenLanguage)
                && !string.IsNullOrWhiteSpace(spokenCaptionLanguage)
                && spokenCaptionLanguage != CaptionLanguage;

            if(isTranslationActive != IsTranslationActive)
                IsTranslationActive = isTranslationActive;
        }

        /// <summary>
        /// Returns null when either incoming caption is already in the target language, so ACS
        /// output is never retranslated into the language it already has. The resulting caption
        /// keeps the spoken source and takes its language and text from the translator; its first
        /// constructor argument is true, while every other Caption here passes false.
        /// </summary>
        private async Task<Caption?> LocallyTranslateCaption(Caption spokenCaption, Caption secondaryCaption)
        {
            if (_captionTranslator is null || !IsTranslationActive)
                return null;

            // When a code has no mapping, the raw language code is used for the comparison below.
            var spokenCaptionLanguage = Language.MapSpeechLanguageCodeToTranslationCode(spokenCaption.Language) ?? spokenCaption.Language;
            var secondaryCaptionLanguage = Language.MapSpeechLanguageCodeToTranslationCode(secondaryCaption.Language) ?? secondaryCaption.Language;
            
            if (spokenCaptionLanguage == CaptionLanguage || secondaryCaptionLanguage == CaptionLanguage)
                return null;

            var translationResult = await _captionTranslator.TranslateSpokenTextAsync(spokenCaption.Language, spokenCaption.Text, CaptionLanguage);
            return new Caption(true, translationResult.Language, spokenCaption.Source, translationResult.Text);
        }

        /// <summary>
        /// Enum.TryParse here ignores case and also accepts numeric strings, which can produce
        /// values that are not defined in the enum.
        /// </summary>
        private static CaptionResultType ConvertStringToCaptionResultType(string resultType)
        {
            if (!Enum.TryParse(typeof(CaptionResultType), resultType, true, out var type))
            {
                return CaptionResultType.Unknown;
            }
            return (CaptionResultType)type;
        }
        #endregion
        #endregion Internal 
        #region CaptionInfoInternal
        //! defined here to avoid doing a cross-library reference to internal from public, as internal won't be discoverable by type-checking tools
        internal readonly record struct CaptionInfoInternal(
            CommunicationIdentifierInternal Identifier,
            string DisplayName,
            string CaptionLanguage,
            string CaptionText,
            string ResultType,
            string SpokenLanguage,
            string SpokenText,
            DateTimeOffset Timestamp);
    }
    #endregion
