/*
 * Wraps a JavaScript call object in a .NET ICall, keeps C# copies of its state and turns its JS
 * events into .NET events. CreateCallAsync builds optional helpers from the call agent's options,
 * runs the private constructor and then InitializeAsync. InitializeAsync fetches the feature
 * objects, registers JS callbacks that point back at this instance and reads the call's current
 * properties, participants and streams. From then on JS calls the [JSInvokable] On* handlers,
 * which re-read the changed data under _objLock, update the cached copy and raise the matching
 * event after releasing the lock. Commands forward to the JS call or a feature object after
 * disposed, initialized or active checks, and log JSException instead of rethrowing it; most of
 * them check at least the disposed state. Disposal starts when the state turns Disconnected or
 * when the owner calls DisposeAsync, and it tears down helpers, callbacks, participants, streams
 * and JS references in a fixed order.
 */
using CommunityToolkit.Diagnostics;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Captions;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.DataChannel;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Recording;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Speech;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Static;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.Utilities;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal;

internal class Call : ICall, IAsyncDisposable
{
    /// <summary>
    /// Name of the module-level JS function that GetServerCallIdAsync calls with the call object.
    /// It is public and static, so it can be read without an instance.
    /// </summary>
    public static readonly string GetServerCallIdJSFunction = "getServerCallId";
    /// <summary>
    /// Receives activation requests from RequestRemoteVideoStreamInitializationAsync and is emptied
    /// with RemoveAll before hang-up. It is also the first child released in DisposeAsyncCore.
    /// </summary>
    internal readonly ResourceInitializationManager ActiveRemoteVideoStreamManager;
    private readonly ILogger _logger;
    private readonly AcsModule _acsModule;
    private readonly ICallAgent _callAgent;
    private readonly IDeviceManager _deviceManager;
    /// <summary>
    /// The JS call object that every command and property read goes through. It receives its own JS
    /// "dispose" only after all feature objects and callbacks derived from it have been released.
    /// </summary>
    private readonly IJSObjectReference _jsCall;
    /// <summary>
    /// Handed to JS in AddCallbacks so that JS can call the [JSInvokable] handlers on this
    /// instance. It is the last resource released in DisposeAsyncCore.
    /// </summary>
    private readonly DotNetObjectReference<Call> _thisDotNetRef;
    /// <summary>
    /// Upper bound on loop passes in GetServerCallIdAsync. A pass that does not reach JS still
    /// counts.
    /// </summary>
    private readonly int MaxGetServerCallIdRetries = 3;
    /// <summary>
    /// Maps each JS event name to the callback handle returned by AddCallbackAsync, and
    /// RemoveCallbacks uses the key as the event name when unregistering. Dictionary.Add throws on
    /// a repeated key, so AddCallbacks may run only once per instance, which the _initialized check
    /// makes sure of.
    /// </summary>
    private readonly Dictionary<string, IJSObjectReference> _jsCallCallbacks = [];
    private readonly CallTranscription _callTranscription;
    private readonly ClosedCaptions _closedCaptions;
    private readonly DataChannelManager _dataChannelManager;
    private readonly CallRecording _callRecording;
    private readonly LocalCallRecording _localCallRecording;
    /// <summary>
    /// Cached mirrors of the JS call's stream and participant collections. Initialization fills
    /// them, the On*Updated handlers change them, and disposal empties them.
    /// </summary>
    private readonly List<ILocalVideoStream> _localVideoStreams = [];
    private readonly List<LocalAudioStream> _localAudioStreams = [];
    private readonly List<RemoteAudioStream> _remoteAudioStreams = [];
    /// <summary>
    /// Keyed by participant Id and filled only through
    /// AddRemoteParticipantToCallRemoteParticipants. Its Dictionary.Add throws if a second
    /// participant with the same Id arrives.
    /// </summary>
    private readonly Dictionary<string, IRemoteParticipant> _remoteParticipants = [];
    private readonly RemoteParticipantControl _remoteParticipantControl;
    /// <summary>
    /// Single-entry async lock that serializes initialization, the guard checks in the spotlight
    /// and participant commands, and the JS handlers that change cached state. It is not reentrant,
    /// so a method that holds it must not await another method that waits on it.
    /// </summary>
    private readonly SemaphoreSlim _objLock = new(1, 1);
    /// <summary>
    /// Each feature object is paired with the callback handle registered on it. That pairing lets
    /// RemoveCallbacks unregister the handle, and the callback stays null when the feature is null.
    /// </summary>
    private IJSObjectReference? _jsSpotlightFeature;
    private IJSObjectReference? _jsSpotlightFeatureCallback;
    private IJSObjectReference? _jsDominantSpeakersFeature;
    private IJSObjectReference? _jsDominantSpeakersFeatureCallback;
    private IJSObjectReference? _jsUserFacingDiagnosticsFeatureForMedia;
    private IJSObjectReference? _jsUserFacingDiagnosticsFeatureForMediaCallback;
    private IJSObjectReference? _jsMediaStatsCollector;
    private IJSObjectReference? _jsMediaStatsCollectorCallback;
    /// <summary>
    /// These lists are replaced wholesale, never changed in place, so a list already handed out in
    /// event args or read-only wrappers keeps its old contents.
    /// </summary>
    private List<string> _dominantSpeakers = [];
    private List<SpotlightedParticipant> _spotlightedParticipants = [];
    /// <summary>
    /// _disposed becomes true only at the end of DisposeAsyncCore, and _initialized only in
    /// InitializeAsync. Most public commands test one or both before acting.
    /// </summary>
    private bool _disposed;
    private bool _initialized;
    
    public ICallRecording CallRecording => _callRecording;
    public ICallTranscription CallTranscription => _callTranscription;
    public IClosedCaptions ClosedCaptions => _closedCaptions;
    public ICustomClosedCaptions CustomClosedCaptions { get; }
    public IDataChannel DataChannel => _dataChannelManager;
    public string DisplayName => _callAgent.DisplayName;
    public ILocalCallRecording LocalCallRecording => _localCallRecording;
    public bool IsIncomingAudioMuted { get; private set; }
    public bool IsMuted { get; private set; }
    public bool IsScreenSharingOn { get; private set; }
    public int MaxParticipantsToSpotlight { get; private set; }
    public IRemoteParticipantControl RemoteParticipantControl => _remoteParticipantControl;
    public CallState State { get; private set; }
    public int TotalParticipantCount { get; private set; }
    public CommunicationIdentifier UserId => _callAgent.UserId;

    /// <summary>
    /// AsReadOnly wraps the current list without copying it. A wrapper therefore shows later Add
    /// and Clear calls on the same list, but not a list that replaced the field.
    /// </summary>
    public IReadOnlyList<string> DominantSpeakers => _dominantSpeakers.AsReadOnly();
    public IReadOnlyList<LocalAudioStream> LocalAudioStreams => _localAudioStreams.AsReadOnly();
    public IReadOnlyList<ILocalVideoStream> LocalVideoStreams => _localVideoStreams.AsReadOnly();
    public IReadOnlyList<RemoteAudioStream> RemoteAudioStreams => _remoteAudioStreams.AsReadOnly();
    public IReadOnlyDictionary<string, IRemoteParticipant> RemoteParticipants => _remoteParticipants.AsReadOnly();
    public IReadOnlyList<SpotlightedParticipant> SpotlightedParticipants => _spotlightedParticipants.AsReadOnly();

    public event EventHandler<CallScenarioChangedEventArgs>? CallScenarioChanged;
    public event EventHandler? CurrentVideoConstraintsChanged;
    public event EventHandler? DisposeStarted;
    public event EventHandler<DominantSpeakersChangedEventArgs>? DominantSpeakersChanged;
    public event EventHandler<IncomingAudioMutedChangedEventArgs>? IncomingAudioMutedChanged;
    public event EventHandler<IsScreenSharingOnChangedEventArgs>? IsScreenSharingOnChanged;
    public event EventHandler? MutedByOthers;
    public event EventHandler<CallMutedChangedEventArgs>? MutedChanged;
    public event EventHandler<CallStateChangedEventArgs>? StateChanged;
    public event EventHandler<LocalVideoStreamsUpdatedEventArgs>? LocalVideoStreamsUpdated;
    public event EventHandler<RemoteParticipantsUpdatedEventArgs>? RemoteParticipantsUpdated;
    public event EventHandler<TotalParticipantCountChangedEventArgs>? TotalParticipantCountChanged;
    public event EventHandler<SpotlightChangedEventArgs>? SpotlightChanged;
    public event EventHandler<UserFacingDiagnosticsForMediaEventArgs>? UserFacingDiagnosticsForMedia;
    public event EventHandler? MediaStatsReportSampleUpdated;

    /// <summary>
    /// These defaults hold only until InitializeAsync reads the real values from the JS call.
    /// </summary>
    public CallInformationScenario CallScenario { get; private set; } = CallInformationScenario.Unknown;
    public VideoConstraints CurrentVideoConstraints { get; private set; } = new(null);
    public string Direction { get; private set; } = "";
    public string GroupId { get; private set; } = "";
    public string Id { get; private set; } = "";
    public MediaStatsReportSample MediaStatsReportSample { get; private set; } = new();
    public string RoomId { get; private set; } = "";

    /// <summary>
    /// Any state other than None, Disconnecting and Disconnected counts as active. Commands that
    /// check this return quietly, or return false, outside it instead of throwing.
    /// </summary>
    private bool IsCallActive => State is not CallState.None and not CallState.Disconnecting and not CallState.Disconnected;

    /// <summary>
    /// Private, so that instances come from CreateCallAsync, which also runs InitializeAsync. The
    /// child helpers receive this instance before any JS state has been read.
    /// </summary>
    private Call(
        AcsModule acsModule,
        ICallAgent callAgent,
        IDeviceManager deviceManager,
        IJSObjectReference jsCall,
        HttpClient? captionTranslationHttpClient,
        ISpeechTranslationRecognizer? speechTranslationRecognizer,
        CallRecordingClient? callRecordingClient)
    {
        _logger = Logging.LoggerFactory.CreateLogger<Call>();
        _acsModule = acsModule;
        _callAgent = callAgent;
        _deviceManager = deviceManager;
        _jsCall = jsCall;
        _thisDotNetRef = DotNetObjectReference.Create(this);
        // Each helper keeps a reference back to this call or to the shared JS module and call
        // object, and is disposed in DisposeAsyncCore.
        _callTranscription = new CallTranscription(this, callAgent.TenantId);
        _closedCaptions = new(acsModule, jsCall, this, captionTranslationHttpClient);
        _dataChannelManager = new(_acsModule, _jsCall);
        _callRecording = new(_acsModule, _jsCall, this, callRecordingClient);
        _localCallRecording = new(_acsModule, this);
        _remoteParticipantControl = new(this, _callAgent.ParticipantControlOptions);
        // With no recognizer, a DisabledCustomClosedCaptions is created instead, so
        // CustomClosedCaptions is never null.
        CustomClosedCaptions = speechTranslationRecognizer is null
            ? new DisabledCustomClosedCaptions()
            : new CustomClosedCaptions(this, deviceManager, speechTranslationRecognizer);
        ActiveRemoteVideoStreamManager = new(6);
    }

    /// <summary>
    /// The usual async dispose pattern: do the async cleanup, then suppress finalization.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore()
            .ConfigureAwait(false);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The work runs only while _disposed is false. The flag is set only after every step below has
    /// finished, so any step that throws leaves it false.
    /// </summary>
    protected virtual async ValueTask DisposeAsyncCore()
    {
        if (_disposed is false)
        {
            // Raised before any child is torn down, so subscribers still see intact collections
            // and helpers.
            DisposeStarted?.Invoke(this, EventArgs.Empty);
            await ActiveRemoteVideoStreamManager.DisposeAsync()
                .ConfigureAwait(false);

            await _callTranscription.DisposeAsync()
                .ConfigureAwait(false);

            await _closedCaptions.DisposeAsync()
                .ConfigureAwait(false);

            // Disposed only when the chosen implementation implements IAsyncDisposable.
            if (CustomClosedCaptions is IAsyncDisposable customClosedCaptions)
            {
                await customClosedCaptions.DisposeAsync()
                    .ConfigureAwait(false);
            }

            await _dataChannelManager.DisposeAsync();
            await _callRecording.DisposeAsync();
            await _localCallRecording.DisposeAsync();
            // Callbacks are unregistered before the feature fields below are nulled, because
            // RemoveCallbacks skips a feature's callback once that feature field is null.
            await RemoveCallbacks()
                .ConfigureAwait(false);

            // The cast relies on every stored participant being a RemoteParticipant, which is true
            // because only CreateRemoteParticipantAsync produces them here. Any other
            // implementation would make the cast throw.
            foreach (var remoteParticipant in _remoteParticipants.Values)
            {
                await ((RemoteParticipant)remoteParticipant).DisposeAsync()
                    .ConfigureAwait(false);
            }
            _remoteParticipants.Clear();

            // Local video streams are closed with CloseAsync at disposal, while
            // OnLocalVideoStreamsUpdated calls DisposeAsync on streams it removes.
            foreach (var localVideoStream in _localVideoStreams)
            {
                await ((LocalVideoStream)localVideoStream).CloseAsync()
                    .ConfigureAwait(false);
            }
            _localVideoStreams.Clear();

            foreach (var localAudioStream in _localAudioStreams)
            {
                await localAudioStream.DisposeAsync()
                    .ConfigureAwait(false);
            }
            _localAudioStreams.Clear();

            foreach (var remoteAudioStream in _remoteAudioStreams)
            {
                await remoteAudioStream.DisposeAsync()
                    .ConfigureAwait(false);
            }
            _remoteAudioStreams.Clear();

            // Each feature object first gets a JS-side "dispose" call. Then its .NET reference is
            // released and the field nulled, so a later pass skips it.
            if (_jsSpotlightFeature != null)
            {
                await _jsSpotlightFeature.InvokeVoidAsync("dispose")
                    .ConfigureAwait(false);

                await _jsSpotlightFeature.DisposeAsync()
                    .ConfigureAwait(false);

                _jsSpotlightFeature = null;
            }

            if (_jsDominantSpeakersFeature != null)
            {
                await _jsDominantSpeakersFeature.InvokeVoidAsync("dispose")
                    .ConfigureAwait(false);

                await _jsDominantSpeakersFeature.DisposeAsync()
                    .ConfigureAwait(false);

                _jsDominantSpeakersFeature = null;
            }

            if (_jsMediaStatsCollector != null)
            {
                await _jsMediaStatsCollector.InvokeVoidAsync("dispose")
                    .ConfigureAwait(false);

                await _jsMediaStatsCollector.DisposeAsync()
                    .ConfigureAwait(false);

                _jsMediaStatsCollector = null;
            }

            // The call object goes last among the JS references, after every feature object and
            // callback that was obtained from it.
            await _jsCall.InvokeVoidAsync("dispose")
                .ConfigureAwait(false);

            await _jsCall.DisposeAsync()
                .ConfigureAwait(false);

            // The .NET reference used by JS callbacks is released after all callbacks have been
            // unregistered.
            _remoteParticipantControl.Dispose();
            _thisDotNetRef.Dispose();
            _disposed = true;
        }
    }

    /// <summary>
    /// Decides which optional helpers the call gets from the call agent's option groups, then
    /// builds and initializes the call. Caption translation and call recording need both Enabled
    /// and IsValid; for example Enabled true with IsValid false leaves the HttpClient null, and
    /// ClosedCaptions receives null.
    /// </summary>
    public static async Task<Call> CreateCallAsync(
        AcsModule acsModule,
        ICallAgent callAgent,
        IDeviceManager deviceManager,
        IJSObjectReference jsCall)
    {
        HttpClient? captionTranslationHttpClient = null;
        if (callAgent.CaptionTranslationOptions.Enabled && callAgent.CaptionTranslationOptions.IsValid)
        {
            captionTranslationHttpClient = callAgent.CaptionTranslationOptions.HttpClient;
        }

        ISpeechTranslationRecognizer? speechTranslationRecognizer = null;
        // Custom closed captions are gated on IsValid alone. The timestamp provider defaults to a
        // local one and is replaced by a server-backed one when a ServerTimestampClient is
        // configured.
        if (callAgent.CustomClosedCaptionsOptions.IsValid)
        {
            ITimestampProvider timestampProvider = new LocalTimestampProvider();

            if (callAgent.CustomClosedCaptionsOptions.ServerTimestampClient is ServerTimestampClient serverTimestampClient)
            {
                timestampProvider = new ServerTimestampProvider(serverTimestampClient.HttpClient, serverTimestampClient.RequestUri);
            }

            // A configured AuthTokenClient takes precedence. Only when it is absent does the
            // recognizer get the subscription key, passed with the null-forgiving operator.
            if (callAgent.CustomClosedCaptionsOptions.AuthTokenClient is AuthTokenClient authTokenClient)
            {
                speechTranslationRecognizer = new SpeechTranslationRecognizer(
                    acsModule,
                    authTokenClient.HttpClient,
                    authTokenClient.RequestUri,
                    callAgent.CustomClosedCaptionsOptions.Region,
                    timestampProvider);
            }
            else
            {
                speechTranslationRecognizer = new SpeechTranslationRecognizer(
                    acsModule,
                    callAgent.CustomClosedCaptionsOptions.SubscriptionKey!,
                    callAgent.CustomClosedCaptionsOptions.Region,
                    timestampProvider);
            }
        }

        CallRecordingClient? callRecordingClient = null;
        if (callAgent.CallRecordingOptions.Enabled && callAgent.CallRecordingOptions.IsValid)
        {
            callRecordingClient = callAgent.CallRecordingOptions.CallRecordingClient;
        }

        var call = new Call(
            acsModule,
            callAgent,
            deviceManager,
            jsCall,
            captionTranslationHttpClient,
            speechTranslationRecognizer,
            callRecordingClient);

        // Initialization is awaited before the call is returned, so callers of this factory
        // receive an instance whose _initialized flag is already true.
        await call.InitializeAsync();
        return call;
    }

    /// <summary>
    /// Order matters here. Feature objects are fetched first so AddCallbacks can register on them,
    /// and callbacks are registered before the snapshot reads. A change that fires during the reads
    /// makes its handler wait on _objLock and re-read once initialization releases it.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            // WaitAsync sits inside the try, so the finally releases the lock on every exit path,
            // including exceptions from the JS reads.
            await _objLock.WaitAsync();
            // A second call finds _initialized true and does no JS work.
            if (_initialized is false)
            {
                _jsSpotlightFeature = await _acsModule.InvokeAsync<IJSObjectReference>("getSpotlightFeature", _jsCall);
                _jsDominantSpeakersFeature = await _acsModule.InvokeAsync<IJSObjectReference>("getDominantSpeakersFeature", _jsCall);
                _jsUserFacingDiagnosticsFeatureForMedia = await _acsModule.InvokeAsync<IJSObjectReference>("getUserFacingDiagnosticsFeatureForMedia", _jsCall);
                _jsMediaStatsCollector = await _acsModule.InvokeAsync<IJSObjectReference>("getMediaStatsCollector", _jsCall);
                await AddCallbacks(_thisDotNetRef);

                // A scenario string that cannot be parsed becomes Unknown rather than throwing.
                CallScenario = ConvertStringToCallInformationScenario(await _acsModule.GetNestedPropertyAsync<string>(_jsCall, "info", "callScenario"));
                CurrentVideoConstraints = await _acsModule.GetNestedPropertyAsync<VideoConstraints>(_jsCall, "mediaConstraintsManager", "currentVideoConstraints");
                Direction = await _acsModule.GetPropertyAsync<string>(_jsCall, "direction");
                GroupId = await _acsModule.GetNestedPropertyAsync<string>(_jsCall, "info", "groupId");
                RoomId = await _acsModule.GetNestedPropertyAsync<string>(_jsCall, "info", "roomId");
                Id = await _acsModule.GetPropertyAsync<string>(_jsCall, "id");
                IsMuted = await _acsModule.GetPropertyAsync<bool>(_jsCall, "isMuted");
                IsScreenSharingOn = await _acsModule.GetPropertyAsync<bool>(_jsCall, "isScreenSharingOn");
                // The state string is parsed case-insensitively. An unrecognized value maps to
                // None, which IsCallActive treats as inactive.
                State = ConvertStringToCallState(await _acsModule.GetPropertyAsync<string>(_jsCall, "state"));
                TotalParticipantCount = await _acsModule.GetPropertyAsync<int>(_jsCall, "totalParticipantCount");

                var remoteParticipants = await _acsModule.GetArrayPropertyAsync(_jsCall, "remoteParticipants");
                foreach (var jsRemoteParticipant in remoteParticipants)
                {
                    // Bot and unknown-kind participants are created but not stored. The bool
                    // result is ignored at this point.
                    AddRemoteParticipantToCallRemoteParticipants(await RemoteParticipant.CreateRemoteParticipantAsync(
                        _acsModule, jsRemoteParticipant, this));
                }

                // The shared-screen source id is read once and handed to every local video stream
                // created below. It is empty if the lookup threw.
                string sharedScreenId = await GetSharedScreenId();
                var localVideoStreams = await _acsModule.GetArrayPropertyAsync(_jsCall, "localVideoStreams");
                foreach (var jsVideoStream in localVideoStreams)
                {
                    ILocalVideoStream localVideoStream = await LocalVideoStream.CreateLocalVideoStreamAsync(_acsModule, _deviceManager, jsVideoStream, sharedScreenId);
                    _localVideoStreams.Add(localVideoStream);
                }

                var localAudioStreams = await _acsModule.GetArrayPropertyAsync(_jsCall, "localAudioStreams");
                foreach (var jsAudioStream in localAudioStreams)
                {
                    var localAudioStream = await LocalAudioStream.CreateLocalAudioStreamAsync(_acsModule, jsAudioStream);
                    _localAudioStreams.Add(localAudioStream);
                }

                var remoteAudioStreams = await _acsModule.GetArrayPropertyAsync(_jsCall, "remoteAudioStreams");
                foreach (var jsAudioStream in remoteAudioStreams)
                {
                    var remoteAudioStream = await RemoteAudioStream.CreateRemoteAudioStreamAsync(_acsModule, jsAudioStream);
                    _remoteAudioStreams.Add(remoteAudioStream);
                }

                // These values are read only when the JS feature object exists. Otherwise
                // MaxParticipantsToSpotlight stays 0 and the spotlight list stays empty.
                if (_jsSpotlightFeature != null)
                {
                    MaxParticipantsToSpotlight = await _acsModule.GetPropertyAsync<int>(_jsSpotlightFeature, "maxParticipantsToSpotlight");
                    _spotlightedParticipants = await GetSpotlightedParticipantsInternalAsync();
                }

                if (_jsDominantSpeakersFeature != null)
                {
                    var dominantSpeakersInfo = await _acsModule.GetPropertyAsync<DominantSpeakersInfo>(_jsDominantSpeakersFeature, "dominantSpeakers");
                    // Only the speaker Ids are kept, in the order the JS list gives them.
                    _dominantSpeakers = dominantSpeakersInfo.SpeakersList.Select(x => x.Id).ToList();
                }

                // The data channel and recording are initialized last. Closed captions are not
                // initialized here; OnStateChanged does that when the state reaches Connected.
                await _dataChannelManager.InitializeAsync();
                await _callRecording.InitializeAsync();
            }

            // Set even when the block above was skipped, which keeps the flag true after a repeat
            // call.
            _initialized = true;
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Each pass calls JS only while State is Connected; the loop stops once a non-empty id arrives
    /// or after three passes. When not connected, all three passes run back to back without a JS
    /// call or delay, and the method returns null. Example: pass one throws a JSException and waits
    /// 100 ms, pass two returns an id, and the loop ends there.
    /// </summary>
    public async Task<string?> GetServerCallIdAsync()
    {
        string? serverCallId = null;

        // string.IsNullOrEmpty treats an empty result like no result, so an empty id triggers
        // another pass while passes remain.
        for (int i = 0; i < MaxGetServerCallIdRetries && string.IsNullOrEmpty(serverCallId); i++)
        {
            // The disposed check runs on every pass, so disposal during the 100 ms wait makes the
            // next pass throw.
            if (_disposed)
            {
                throw DisposedException();
            }

            try
            {
                if (State == CallState.Connected)
                {
                    serverCallId = await _acsModule.InvokeAsync<string>(GetServerCallIdJSFunction, _jsCall);
                }
            }
            catch (JSException e)
            {
                _logger.LogError
                (
                    e,
                    "Attempt {Attempt} of {MaxAttempts}: Exception in {Method}",
                    i + 1,
                    MaxGetServerCallIdRetries,
                    nameof(GetServerCallIdAsync)
                );

                // Short wait before making another attempt
                await Task.Delay(100);
            }
        }

        return serverCallId;
    }

    /// <summary>
    /// The Guard checks throw argument exceptions before the lock is taken, for an Unknown kind or
    /// a blank Id.
    /// </summary>
    public async Task AddParticipantAsync(CommunicationIdentifier userId)
    {
        Guard.IsTrue(userId.Kind is not CommunicationIdentifierKind.Unknown);
        Guard.IsNotWhiteSpace(userId.Id);

        try
        {
            // The lock covers only the state checks and is released before the JS call, so JS
            // event handlers are not held up while addParticipant runs.
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            // An inactive call makes this a silent no-op, not an error.
            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            // The identifier is sent in its JS interop form. The object reference returned by
            // addParticipant is not used here.
            await _jsCall.InvokeAsync<IJSObjectReference>("addParticipant", new object[]
            {
                new CommunicationIdentifierInternal(userId).JSInteropArgument,
            });
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in AddParticipantAsync");
        }
    }

    /// <summary>
    /// Only the disposed state is checked. Remote video activations are dropped before hangUp is
    /// sent with forEveryone = false. The resulting stateChanged event reaches OnStateChanged,
    /// which disposes this instance once the state is Disconnected.
    /// </summary>
    public async Task HangUpAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        await ActiveRemoteVideoStreamManager.RemoveAll();

        try
        {
            await _jsCall.InvokeVoidAsync("hangUp", new { forEveryone = false });
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in HangUpAsync");
        }
    }

    /// <summary>
    /// IsMuted is not changed here. It follows only when JS raises isMutedChanged and
    /// OnIsMutedChanged re-reads the value.
    /// </summary>
    public async Task MuteAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            await _jsCall.InvokeVoidAsync("mute");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in MuteAsync");
        }
    }

    /// <summary>
    /// Like MuteAsync, this only asks JS. The cached IsMuted changes later in OnIsMutedChanged.
    /// </summary>
    public async Task UnmuteAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            await _jsCall.InvokeVoidAsync("unmute");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in UnmuteAsync");
        }
    }

    /// <summary>
    /// The route depends on the cached CallScenario. Multiparty goes through
    /// RemoteParticipantControl, and every other scenario, including Unknown, uses the JS call's
    /// own method. A JSException from either route is logged.
    /// </summary>
    public async Task MuteAllRemoteParticipantsAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            if (CallScenario == CallInformationScenario.Multiparty)
            {
                await RemoteParticipantControl.MuteAllRemoteParticipantsAsync();
            }
            else
            {
                await _jsCall.InvokeVoidAsync("muteAllRemoteParticipants");
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in MuteAllRemoteParticipantsAsync");
        }
    }

    /// <summary>
    /// IsIncomingAudioMuted follows later through OnIsIncomingAudioMutedChanged, not from this
    /// call.
    /// </summary>
    public async Task MuteIncomingAudioAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            await _jsCall.InvokeVoidAsync("muteIncomingAudio");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in MuteIncomingAudioAsync");
        }
    }

    public async Task UnmuteIncomingAudioAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            await _jsCall.InvokeVoidAsync("unmuteIncomingAudio");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in UnmuteIncomingAudioAsync");
        }
    }

    /// <summary>
    /// The JS stream reference is captured while the lock is held, and stopVideo is sent after the
    /// lock is released. A stream that is not a LocalVideoStream yields null from the as-cast and
    /// nothing is sent.
    /// </summary>
    public async Task StopLocalVideoStreamAsync(ILocalVideoStream localVideoStream)
    {
        IJSObjectReference? jsVideoStream = null;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }

            jsVideoStream = (localVideoStream as LocalVideoStream)?.JSVideoStream;
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            if (jsVideoStream != null)
            {
                // The stream is not removed from _localVideoStreams here. That happens when JS
                // reports it in OnLocalVideoStreamsUpdated.
                await _jsCall.InvokeVoidAsync("stopVideo", jsVideoStream);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StopLocalVideoStreamAsync");
        }
    }

    /// <summary>
    /// Returns true only after a JS stream was created and startVideo completed. It returns false
    /// when the call is inactive, when no stream could be created, or when a JSException is logged.
    /// These checks run without _objLock.
    /// </summary>
    public async Task<bool> StartLocalVideoStreamAsync(VideoDeviceInfo videoDeviceInfo)
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        if (_initialized is false)
        {
            throw NotInitializedException();
        }

        if (IsCallActive is false)
        {
            return false;
        }

        try
        {
            var jsLocalVideoStream = await _deviceManager.CreateLocalVideoStreamJSObjectReferenceAsync(videoDeviceInfo);
            if (jsLocalVideoStream != null)
            {
                await _jsCall.InvokeVoidAsync("startVideo", jsLocalVideoStream);
                // The temporary handle is released after startVideo. The .NET-side
                // LocalVideoStream entry is added when JS reports the new stream through
                // localVideoStreamsUpdated.
                await jsLocalVideoStream.DisposeAsync();
                return true;
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartLocalVideoStreamAsync");
        }

        return false;
    }

    /// <summary>
    /// Same flow as the device overload, but the JS stream is built from a raw media stream.
    /// </summary>
    public async Task<bool> StartLocalVideoStreamAsync(
        IRawMediaStream rawMediaStream)
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        if (_initialized is false)
        {
            throw NotInitializedException();
        }

        if (IsCallActive is false)
        {
            return false;
        }

        try
        {
            var jsLocalVideoStream = await _deviceManager.CreateLocalVideoStreamJSObjectReferenceAsync(rawMediaStream);
            if (jsLocalVideoStream != null)
            {
                await _jsCall.InvokeVoidAsync("startVideo", jsLocalVideoStream);
                await jsLocalVideoStream.DisposeAsync();
                return true;
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartLocalVideoStreamAsync");
        }

        return false;
    }

    /// <summary>
    /// IsScreenSharingOn is not set here. OnIsScreenSharingOnChanged updates it when JS reports the
    /// change.
    /// </summary>
    public async Task StartLocalScreenSharingAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        if (_initialized is false)
        {
            throw NotInitializedException();
        }

        if (IsCallActive is false)
        {
            return;
        }

        try
        {
            await _jsCall.InvokeVoidAsync("startScreenSharing");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartLocalScreenSharingAsync");
        }
    }

    /// <summary>
    /// Returns nothing. When no JS stream can be created from the raw media stream, no
    /// startScreenSharing call is made.
    /// </summary>
    public async Task StartLocalScreenSharingAsync(
        IRawMediaStream rawMediaStream)
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        if (_initialized is false)
        {
            throw NotInitializedException();
        }

        if (IsCallActive is false)
        {
            return;
        }

        try
        {
            var jsLocalVideoStream = await _deviceManager.CreateLocalVideoStreamJSObjectReferenceAsync(rawMediaStream);
            if (jsLocalVideoStream != null)
            {
                await _jsCall.InvokeVoidAsync("startScreenSharing", jsLocalVideoStream);
                await jsLocalVideoStream.DisposeAsync();
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartLocalScreenSharingAsync");
        }
    }

    /// <summary>
    /// Only the disposed state is checked, so this is sent even on an inactive or uninitialized
    /// call.
    /// </summary>
    public async Task StopLocalScreenSharingAsync()
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        try
        {
            await _jsCall.InvokeVoidAsync("stopScreenSharing");
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StopLocalScreenSharingAsync");
        }
    }

    /// <summary>
    /// After setConstraints the applied constraints are read back, because they may differ from the
    /// request. The cache is updated and CurrentVideoConstraintsChanged raised only when the value
    /// read back differs, compared with !=, from the cached one.
    /// </summary>
    public async Task SetVideoConstraintsAsync(VideoConstraints videoConstraints)
    {
        if (_disposed)
        {
            throw DisposedException();
        }

        if (_initialized is false)
        {
            throw NotInitializedException();
        }

        if (IsCallActive is false)
        {
            return;
        }

        try
        {
            Constraints request = new(videoConstraints);
            await _jsCall.InvokeVoidAsync("setConstraints", request);

            var currentVideoConstraints = await _acsModule.GetNestedPropertyAsync<VideoConstraints>(_jsCall, "mediaConstraintsManager", "currentVideoConstraints");
            if (currentVideoConstraints != CurrentVideoConstraints)
            {
                CurrentVideoConstraints = currentVideoConstraints;
                CurrentVideoConstraintsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in SetVideoConstraintsAsync");
        }
    }

    /// <summary>
    /// Builds the argument list for a JS method on jsCallingObject that returns a call object. The
    /// identifier or locator goes first when given, then the options. Example: no locator and no
    /// video device gives one argument, options with videoOptions null and audioOptions { muted =
    /// false }.
    /// </summary>
    public static async Task<IJSObjectReference> CreateCallJSObjectReferenceAsync(
        string methodName,
        IJSObjectReference jsCallingObject,
        IDeviceManager deviceManager,
        object? IdentifiersOrLocator = null,
        VideoDeviceInfo? videoDeviceInfo = null,
        bool muted = false,
        VideoConstraints? videoConstraints = null)
    {
        object? videoOptions = null;
        object audioOptions = new { muted };

        IJSObjectReference? jsLocalVideoStream = null;
        // Video options are set only when a device is given and a JS local video stream is
        // actually created. Otherwise videoOptions stays null and videoConstraints is not sent.
        if (videoDeviceInfo != null)
        {
            jsLocalVideoStream = await deviceManager.CreateLocalVideoStreamJSObjectReferenceAsync(videoDeviceInfo.Value);
            if (jsLocalVideoStream != null)
            {
                videoOptions = new
                {
                    localVideoStreams = new[] { jsLocalVideoStream },
                    videoConstraints,
                };
            }
        }

        var options = new
        {
            videoOptions,
            audioOptions,
        };

        var parameters = new List<object>();
        if (IdentifiersOrLocator != null)
        {
            parameters.Add(IdentifiersOrLocator);
        }

        // options is an anonymous object and so never null, which means this branch always appends
        // it.
        if (options is not null)
        {
            parameters.Add(options);
        }

        // The collection expression turns the list into the object array that InvokeAsync spreads
        // as separate JS arguments.
        var jsCall = await jsCallingObject.InvokeAsync<IJSObjectReference>(methodName, [.. parameters]);

        // The .NET handle to the temporary video stream is released once the JS call object has
        // been obtained.
        if (jsLocalVideoStream != null)
        {
            await jsLocalVideoStream.DisposeAsync()
                .ConfigureAwait(false);
        }

        return jsCall;
    }

    /// <summary>
    /// The checks run under the lock, and the JS call runs after it is released. The cached
    /// spotlight list is refreshed later in OnSpotlightChanged, not here.
    /// </summary>
    public async Task StartSpotlightAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            // If the spotlight feature was not obtained, this does nothing and reports nothing.
            if (_jsSpotlightFeature != null)
            {
                await _jsSpotlightFeature.InvokeVoidAsync("startSpotlight");
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartSpotlightAsync");
        }
    }

    /// <summary>
    /// Same guards as StartSpotlightAsync, calling stopSpotlight with no arguments.
    /// </summary>
    public async Task StopSpotlightAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            if (_jsSpotlightFeature != null)
            {
                await _jsSpotlightFeature.InvokeVoidAsync("stopSpotlight");
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StopSpotlightAsync");
        }
    }

    /// <summary>
    /// Throws before taking the lock if the array is empty or any Id is blank.
    /// </summary>
    public async Task StartSpotlightRemoteParticipantsAsync(CommunicationIdentifierInternal[] communicationIdentifiers)
    {
        Guard.IsGreaterThan(communicationIdentifiers.Length, 0);
        foreach (var communicationIdentifier in communicationIdentifiers)
        {
            Guard.IsNotWhiteSpace(communicationIdentifier.Id);
        }

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            if (_jsSpotlightFeature != null)
            {
                // The identifiers become their JS interop forms and are wrapped once more in an
                // object array. That way InvokeVoidAsync passes them as a single JS array argument
                // instead of spreading them: two identifiers arrive as one argument holding two
                // elements.
                object[] args = communicationIdentifiers.Select(x => (object)x.JSInteropArgument).ToArray();

                await _jsSpotlightFeature.InvokeVoidAsync(
                    "startSpotlight",
                    new object[] { args });
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StartSpotlightRemoteParticipantsAsync");
        }
    }

    /// <summary>
    /// Mirrors StartSpotlightRemoteParticipantsAsync, sending stopSpotlight with one array
    /// argument.
    /// </summary>
    public async Task StopSpotlightRemoteParticipantsAsync(CommunicationIdentifierInternal[] communicationIdentifiers)
    {
        Guard.IsGreaterThan(communicationIdentifiers.Length, 0);
        foreach (var communicationIdentifier in communicationIdentifiers)
        {
            Guard.IsNotWhiteSpace(communicationIdentifier.Id);
        }

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            if (_jsSpotlightFeature != null)
            {
                object[] args = communicationIdentifiers.Select(x => (object)x.JSInteropArgument).ToArray();

                await _jsSpotlightFeature.InvokeVoidAsync(
                    "stopSpotlight",
                    new object[] { args });
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StopSpotlightRemoteParticipantsAsync");
        }
    }

    /// <summary>
    /// Same guards as the other spotlight commands. It sends stopAllSpotlight with no arguments.
    /// </summary>
    public async Task StopSpotlightAllParticipantsAsync()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return;
            }
        }
        finally
        {
            _objLock.Release();
        }

        try
        {
            if (_jsSpotlightFeature != null)
            {
                await _jsSpotlightFeature.InvokeVoidAsync("stopAllSpotlight");
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in StopSpotlightAllParticipantsAsync");
        }
    }

    /// <summary>
    /// Returns an empty list when the call is inactive. Otherwise it queries JS afresh after
    /// releasing the lock and leaves the cached SpotlightedParticipants unchanged.
    /// </summary>
    public async Task<List<SpotlightedParticipant>> GetSpotlightedParticipantsAsync()
    {
        List<SpotlightedParticipant> spotlightedParticipants = new();

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                throw DisposedException();
            }

            if (_initialized is false)
            {
                throw NotInitializedException();
            }

            if (IsCallActive is false)
            {
                return spotlightedParticipants;
            }
        }
        finally
        {
            _objLock.Release();
        }

        return await GetSpotlightedParticipantsInternalAsync();
    }

    /// <summary>
    /// No disposed or state checks. streamType.ToString() yields the enum member name unchanged,
    /// and CameraFlash.Auto maps to "auto" while any other value maps to "off". A new GUID string
    /// tags each capture request, and the string returned by captureFrame is passed through.
    /// </summary>
    public async Task<string> GetSnapshotAsync(string participantId, MediaStreamType streamType, bool islocal, CameraFlash cameraFlash, IJSObjectReference jsImageCache)
    {
        string camelCasedStreamType = streamType.ToString();
        string jsCameraFlash = cameraFlash == CameraFlash.Auto ? "auto" : "off";
        var renderRequestId = Guid.NewGuid().ToString();
        return await _acsModule.InvokeAsync<string>("captureFrame", _jsCall, participantId, camelCasedStreamType, islocal, jsCameraFlash, renderRequestId, jsImageCache);
    }

    /// <summary>
    /// An empty sequence sends no request. Note that ids is enumerated once by Any and may be
    /// enumerated again by RequestActivation.
    /// </summary>
    public async Task RequestRemoteVideoStreamInitializationAsync(IEnumerable<string> ids)
    {
        if (ids.Any())
        {
            await ActiveRemoteVideoStreamManager.RequestActivation(ids);
        }
    }

    /// <summary>
    /// Builds added and removed deltas from the event, disposing each participant reference after
    /// reading it. It refreshes the cached list by a full query and raises SpotlightChanged after
    /// the lock is released. When disposed, the return inside the try still passes through the
    /// finally, so the lock is released.
    /// </summary>
    [JSInvokable]
    public async Task OnSpotlightChanged(IJSObjectReference jsSpotlightChangedEventArgs)
    {
        bool changes = false;

        List<SpotlightedParticipant> added = new();
        List<SpotlightedParticipant> removed = new();
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var jsAddedSpotlightedParticipants = await _acsModule.GetArrayPropertyAsync(jsSpotlightChangedEventArgs, "added");
            var jsRemovedSpotlightedParticipants = await _acsModule.GetArrayPropertyAsync(jsSpotlightChangedEventArgs, "removed");

            foreach (var jsSpotlightedParticipant in jsAddedSpotlightedParticipants)
            {
                var jsIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(jsSpotlightedParticipant, "identifier");
                var id = await _acsModule.GetCommunicationIdentifierId(jsIdentifier);
                var order = await _acsModule.GetPropertyAsync<int>(jsSpotlightedParticipant, "order");

                SpotlightedParticipant spotlightedParticipant = new(id, order);
                added.Add(spotlightedParticipant);
                changes = true;

                await jsSpotlightedParticipant.DisposeAsync();
            }

            foreach (var jsSpotlightedParticipant in jsRemovedSpotlightedParticipants)
            {
                var jsIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(jsSpotlightedParticipant, "identifier");
                var id = await _acsModule.GetCommunicationIdentifierId(jsIdentifier);

                // The order attribute does not exist in the spotlight removed event. Simply use an invalid value.
                SpotlightedParticipant spotlightedParticipant = new(id, 0);
                removed.Add(spotlightedParticipant);
                changes = true;

                await jsSpotlightedParticipant.DisposeAsync();
            }

            // The cache is rebuilt from a full JS query rather than by applying the deltas. This
            // is skipped when the call is no longer active, in which case the old list stays
            // cached.
            if (changes && IsCallActive)
            {
                _spotlightedParticipants = await GetSpotlightedParticipantsInternalAsync();
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changes)
        {
            SpotlightChanged?.Invoke(this, new SpotlightChangedEventArgs(added, removed));
        }
    }

    /// <summary>
    /// No comparison with the previous list is made. Whenever the feature exists, the list is
    /// re-read and DominantSpeakersChanged fires, even if the speakers are the same.
    /// </summary>
    [JSInvokable]
    public async Task OnDominantSpeakersChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            if (_jsDominantSpeakersFeature != null)
            {
                var dominantSpeakersInfo = await _acsModule.GetPropertyAsync<DominantSpeakersInfo>(_jsDominantSpeakersFeature, "dominantSpeakers");
                _dominantSpeakers = dominantSpeakersInfo.SpeakersList.Select(x => x.Id).ToList();

                changed = true;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            // The event receives the list just read, which later refreshes do not change because
            // they replace the field.
            DominantSpeakersChanged?.Invoke(this, new DominantSpeakersChangedEventArgs(_dominantSpeakers));
        }
    }

    /// <summary>
    /// The value is re-read from JS, and the event fires only when it differs from the cached flag.
    /// </summary>
    [JSInvokable]
    public async Task OnIsScreenSharingOnChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var isScreenSharingOn = await _acsModule.GetPropertyAsync<bool>(_jsCall, "isScreenSharingOn");
            if (isScreenSharingOn != IsScreenSharingOn)
            {
                IsScreenSharingOn = isScreenSharingOn;
                changed = true;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            IsScreenSharingOnChanged?.Invoke(this, new IsScreenSharingOnChangedEventArgs(IsScreenSharingOn));
        }
    }

    /// <summary>
    /// State is re-read and compared with the cached one. On reaching Connected, closed captions
    /// are initialized while the lock is still held.
    /// </summary>
    [JSInvokable]
    public async Task OnStateChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var state = ConvertStringToCallState(await _acsModule.GetPropertyAsync<string>(_jsCall, "state"));
            if (state != State)
            {
                State = state;
                changed = true;

                if (State == CallState.Connected)
                {
                    await _closedCaptions.InitializeAsync();
                }
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            // The event is raised outside the lock, before any teardown, so subscribers see
            // Disconnected while the object is still intact. Disposal follows the event and runs
            // only when the state changed in this call.
            StateChanged?.Invoke(this, new CallStateChangedEventArgs(State));

            if (State == CallState.Disconnected)
            {
                await DisposeAsync();
            }
        }
    }

    /// <summary>
    /// Re-reads isMuted and raises MutedChanged only on an actual change.
    /// </summary>
    [JSInvokable]
    public async Task OnIsMutedChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var isMuted = await _acsModule.GetPropertyAsync<bool>(_jsCall, "isMuted");
            if (isMuted != IsMuted)
            {
                IsMuted = isMuted;
                changed = true;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            MutedChanged?.Invoke(this, new CallMutedChangedEventArgs(IsMuted));
        }
    }

    /// <summary>
    /// Synchronous and lock-free. It only checks the disposed flag before raising MutedByOthers.
    /// </summary>
    [JSInvokable]
    public void OnMutedByOthers()
    {
        if (_disposed)
        {
            return;
        }

        MutedByOthers?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Re-reads isIncomingAudioMuted and raises the event only on an actual change.
    /// </summary>
    [JSInvokable]
    public async Task OnIsIncomingAudioMutedChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var isIncomingAudioMuted = await _acsModule.GetPropertyAsync<bool>(_jsCall, "isIncomingAudioMuted");
            if (isIncomingAudioMuted != IsIncomingAudioMuted)
            {
                IsIncomingAudioMuted = isIncomingAudioMuted;
                changed = true;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            IncomingAudioMutedChanged?.Invoke(this, new IncomingAudioMutedChangedEventArgs(IsIncomingAudioMuted));
        }
    }

    /// <summary>
    /// TotalParticipantCountChanged fires only on a real change. The scenario check below runs on
    /// every call that gets past the disposed check, even when the count is the same.
    /// </summary>
    [JSInvokable]
    public async Task OnTotalParticipantCountChanged()
    {
        bool changed = false;

        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var totalParticipantCount = await _acsModule.GetPropertyAsync<int>(_jsCall, "totalParticipantCount");
            if (TotalParticipantCount != totalParticipantCount)
            {
                TotalParticipantCount = totalParticipantCount;
                changed = true;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changed)
        {
            TotalParticipantCountChanged?.Invoke(this, new TotalParticipantCountChangedEventArgs(TotalParticipantCount));
        }

        // Runs after the lock is released. When disposed, the earlier return exits the method, so
        // this is skipped.
        await UpdateCallScenarioIfChanged();
    }

    /// <summary>
    /// Added participants go through the kind filter, so bots and unknown kinds are never reported
    /// as added. Removed participants are looked up by identifier Id; an Id not in the dictionary,
    /// such as a filtered bot, changes nothing, but its JS reference is still released.
    /// </summary>
    [JSInvokable]
    public async Task OnRemoteParticipantsUpdated(IJSObjectReference jsRemoteParticipantsUpdatedEventArgs)
    {
        bool changes = false;

        List<IRemoteParticipant> added = new();
        List<IRemoteParticipant> removed = new();
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var jsAddedRemoteParticipants = await _acsModule.GetArrayPropertyAsync(jsRemoteParticipantsUpdatedEventArgs, "added");
            var jsRemovedRemoteParticipants = await _acsModule.GetArrayPropertyAsync(jsRemoteParticipantsUpdatedEventArgs, "removed");

            foreach (var jsRemoteParticipant in jsAddedRemoteParticipants)
            {
                var remoteParticipant = await RemoteParticipant.CreateRemoteParticipantAsync(_acsModule, jsRemoteParticipant, this);
                bool added_ = AddRemoteParticipantToCallRemoteParticipants(remoteParticipant);
                if (added_)
                {
                    added.Add(remoteParticipant);
                    changes = true;
                }
            }

            foreach (var jsRemoteParticipant in jsRemovedRemoteParticipants)
            {
                var jsIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(jsRemoteParticipant, "identifier");
                var id = await _acsModule.GetCommunicationIdentifierId(jsIdentifier);

                if (_remoteParticipants.TryGetValue(id, out var remoteParticipant))
                {
                    // The entry is taken out of the dictionary before its disposal is awaited, and
                    // the disposed object still appears in the removed list of the event.
                    _remoteParticipants.Remove(id);
                    await ((RemoteParticipant)remoteParticipant).DisposeAsync();
                    removed.Add(remoteParticipant);
                    changes = true;
                }

                await jsRemoteParticipant.DisposeAsync();
                remoteParticipant = null;
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changes)
        {
            RemoteParticipantsUpdated?.Invoke(this, new RemoteParticipantsUpdatedEventArgs(added, removed));
        }

        // A participant change may change the call scenario, so it is re-read after the event.
        // This still runs when nothing was added or removed.
        await UpdateCallScenarioIfChanged();
    }

    [JSInvokable]
    public async Task OnLocalVideoStreamsUpdated(IJSObjectReference jsLocalVideoStreamsUpdatedEventArgs)
    {
        bool changes = false;

        List<ILocalVideoStream> added = new();
        List<ILocalVideoStream> removed = new();
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            var jsAddedLocalVideoStreams = await _acsModule.GetArrayPropertyAsync(jsLocalVideoStreamsUpdatedEventArgs, "added");
            var jsRemovedLocalVideoStreams = await _acsModule.GetArrayPropertyAsync(jsLocalVideoStreamsUpdatedEventArgs, "removed");

            // The shared-screen id is read once per event and applies to every stream added in
            // this batch.
            string sharedScreenId = await GetSharedScreenId();

            foreach (var jsVideoStream in jsAddedLocalVideoStreams)
            {
                ILocalVideoStream localVideoStream = await LocalVideoStream.CreateLocalVideoStreamAsync(_acsModule, _deviceManager, jsVideoStream, sharedScreenId);
                _localVideoStreams.Add(localVideoStream);
                added.Add(localVideoStream);
                changes = true;
            }

            foreach (var jsVideoStream in jsRemovedLocalVideoStreams)
            {
                // Removed streams are matched by their source id. Every cached stream with that id
                // is removed, so duplicates all go in one event.
                string localVideoStreamId = await _acsModule.GetNestedPropertyAsync<string>(jsVideoStream, "source", "id");
                // ToList makes a copy first, because removing from _localVideoStreams while
                // enumerating a Where over it would throw.
                var localVideoStreamsToRemove = _localVideoStreams.Where(x => x.Id == localVideoStreamId).ToList();
                foreach (var localVideoStream in localVideoStreamsToRemove)
                {
                    _localVideoStreams.Remove(localVideoStream);
                    await ((LocalVideoStream)localVideoStream).DisposeAsync();
                    removed.Add(localVideoStream);
                    changes = true;
                }

                await jsVideoStream.DisposeAsync();
            }
        }
        finally
        {
            _objLock.Release();
        }

        if (changes)
        {
            LocalVideoStreamsUpdated?.Invoke(this, new LocalVideoStreamsUpdatedEventArgs(added, removed));
        }
    }

    /// <summary>
    /// No lock and no disposed check. It forwards the diagnostic name and its boolean value
    /// straight to subscribers.
    /// </summary>
    [JSInvokable]
    public async Task OnUserFacingDiagnosticsForMediaChanged(IJSObjectReference jsDiagnosticChangedEventArgs)
    {
        string diagnostic = await _acsModule.GetPropertyAsync<string>(jsDiagnosticChangedEventArgs, "diagnostic");
        bool value = await _acsModule.GetPropertyAsync<bool>(jsDiagnosticChangedEventArgs, "value");

        UserFacingDiagnosticsForMedia?.Invoke(this, new UserFacingDiagnosticsForMediaEventArgs(diagnostic, value));
    }

    /// <summary>
    /// The whole list is rebuilt instead of applying deltas. Each cached stream is disposed, then
    /// every stream JS now reports is recreated, and no .NET event is raised.
    /// </summary>
    [JSInvokable]
    public async Task OnLocalAudioStreamsUpdated()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            foreach (var localAudioStream in _localAudioStreams)
            {
                await localAudioStream.DisposeAsync();
            }
            _localAudioStreams.Clear();

            var localAudioStreams = await _acsModule.GetArrayPropertyAsync(_jsCall, "localAudioStreams");
            foreach (var jsAudioStream in localAudioStreams)
            {
                var localAudioStream = await LocalAudioStream.CreateLocalAudioStreamAsync(_acsModule, jsAudioStream);
                _localAudioStreams.Add(localAudioStream);
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Same full rebuild as OnLocalAudioStreamsUpdated, for remote audio streams. The local
    /// variable named localAudioStreams holds the remote ones here.
    /// </summary>
    [JSInvokable]
    public async Task OnRemoteAudioStreamsUpdated()
    {
        try
        {
            await _objLock.WaitAsync();
            if (_disposed)
            {
                return;
            }

            foreach (var remoteAudioStream in _remoteAudioStreams)
            {
                await remoteAudioStream.DisposeAsync();
            }
            _remoteAudioStreams.Clear();

            var localAudioStreams = await _acsModule.GetArrayPropertyAsync(_jsCall, "remoteAudioStreams");
            foreach (var jsAudioStream in localAudioStreams)
            {
                var remoteAudioStream = await RemoteAudioStream.CreateRemoteAudioStreamAsync(_acsModule, jsAudioStream);
                _remoteAudioStreams.Add(remoteAudioStream);
            }
        }
        finally
        {
            _objLock.Release();
        }
    }

    /// <summary>
    /// Seven arrays are read from the sample: receive and send for audio, screen share and video,
    /// plus transports. They replace MediaStatsReportSample as a whole before the event fires. No
    /// lock or disposed check is used.
    /// </summary>
    [JSInvokable]
    public async Task OnSampleReported(IJSObjectReference mediaStatsReportSampleEventArgs)
    {
        var incomingAudioMediaStats = await _acsModule.GetNestedPropertyAsync<IncomingAudioMediaStats[]>(mediaStatsReportSampleEventArgs, "audio", "receive");
        var incomingScreenMediaStats = await _acsModule.GetNestedPropertyAsync<IncomingScreenShareMediaStats[]>(mediaStatsReportSampleEventArgs, "screenShare", "receive");
        var incomingVideoMediaStats = await _acsModule.GetNestedPropertyAsync<IncomingVideoMediaStats[]>(mediaStatsReportSampleEventArgs, "video", "receive");
        var outgoingAudioMediaStats = await _acsModule.GetNestedPropertyAsync<OutgoingAudioMediaStats[]>(mediaStatsReportSampleEventArgs, "audio", "send");
        var outgoingScreenMediaStats = await _acsModule.GetNestedPropertyAsync<OutgoingScreenShareMediaStats[]>(mediaStatsReportSampleEventArgs, "screenShare", "send");
        var outgoingVideoMediaStats = await _acsModule.GetNestedPropertyAsync<OutgoingVideoMediaStats[]>(mediaStatsReportSampleEventArgs, "video", "send");
        var transportMediaStats = await _acsModule.GetPropertyAsync<TransportMediaStats[]>(mediaStatsReportSampleEventArgs, "transports");

        MediaStatsReportSample = new(
            incomingAudioMediaStats.ToList(),
            incomingScreenMediaStats.ToList(),
            incomingVideoMediaStats.ToList(),
            outgoingAudioMediaStats.ToList(),
            outgoingScreenMediaStats.ToList(),
            outgoingVideoMediaStats.ToList(),
            transportMediaStats.ToList());

        MediaStatsReportSampleUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// For internal callers. It raises the same MutedByOthers event as the JS handler but skips the
    /// disposed check.
    /// </summary>
    internal void InvokeMutedByOthersEvent()
    {
        MutedByOthers?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Registers ten call-level events plus one per feature object that exists. Handler names go
    /// through nameof, so renaming a handler keeps the JS registration in step, but each target
    /// must keep its [JSInvokable] attribute.
    /// </summary>
    private async Task AddCallbacks(DotNetObjectReference<Call> dotNetRef)
    {
        var jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "stateChanged", dotNetRef, nameof(OnStateChanged));
        _jsCallCallbacks.Add("stateChanged", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "totalParticipantCountChanged", dotNetRef, nameof(OnTotalParticipantCountChanged));
        _jsCallCallbacks.Add("totalParticipantCountChanged", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "remoteParticipantsUpdated", dotNetRef, nameof(OnRemoteParticipantsUpdated));
        _jsCallCallbacks.Add("remoteParticipantsUpdated", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "localVideoStreamsUpdated", dotNetRef, nameof(OnLocalVideoStreamsUpdated));
        _jsCallCallbacks.Add("localVideoStreamsUpdated", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "localAudioStreamsUpdated", dotNetRef, nameof(OnLocalAudioStreamsUpdated));
        _jsCallCallbacks.Add("localAudioStreamsUpdated", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "remoteAudioStreamsUpdated", dotNetRef, nameof(OnRemoteAudioStreamsUpdated));
        _jsCallCallbacks.Add("remoteAudioStreamsUpdated", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "isMutedChanged", dotNetRef, nameof(OnIsMutedChanged));
        _jsCallCallbacks.Add("isMutedChanged", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "mutedByOthers", dotNetRef, nameof(OnMutedByOthers));
        _jsCallCallbacks.Add("mutedByOthers", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "isIncomingAudioMutedChanged", dotNetRef, nameof(OnIsIncomingAudioMutedChanged));
        _jsCallCallbacks.Add("isIncomingAudioMutedChanged", jsCallback);

        jsCallback = await _acsModule.AddCallbackAsync(_jsCall, "isScreenSharingOnChanged", dotNetRef, nameof(OnIsScreenSharingOnChanged));
        _jsCallCallbacks.Add("isScreenSharingOnChanged", jsCallback);

        // Feature callbacks are stored in their own fields, not in _jsCallCallbacks, because they
        // are registered on a different JS object than the call.
        if (_jsSpotlightFeature != null)
        {
            jsCallback = await _acsModule.AddCallbackAsync(_jsSpotlightFeature, "spotlightChanged", dotNetRef, nameof(OnSpotlightChanged));
            _jsSpotlightFeatureCallback = jsCallback;
        }

        if (_jsDominantSpeakersFeature != null)
        {
            jsCallback = await _acsModule.AddCallbackAsync(_jsDominantSpeakersFeature, "dominantSpeakersChanged", dotNetRef, nameof(OnDominantSpeakersChanged));
            _jsDominantSpeakersFeatureCallback = jsCallback;
        }

        if (_jsUserFacingDiagnosticsFeatureForMedia != null)
        {
            jsCallback = await _acsModule.AddCallbackAsync(_jsUserFacingDiagnosticsFeatureForMedia, "diagnosticChanged", dotNetRef, nameof(OnUserFacingDiagnosticsForMediaChanged));
            _jsUserFacingDiagnosticsFeatureForMediaCallback = jsCallback;
        }

        if (_jsMediaStatsCollector != null)
        {
            jsCallback = await _acsModule.AddCallbackAsync(_jsMediaStatsCollector, "sampleReported", dotNetRef, nameof(OnSampleReported));
            _jsMediaStatsCollectorCallback = jsCallback;
        }
    }

    /// <summary>
    /// Each call-level handler is unregistered on the JS call and its handle released; the map is
    /// then cleared, so a second run finds nothing to remove.
    /// </summary>
    private async Task RemoveCallbacks()
    {
        foreach (var (eventName, jsCallback) in _jsCallCallbacks)
        {
            await _acsModule.RemoveCallbackAsync(_jsCall, eventName, jsCallback);
            await jsCallback.DisposeAsync();
        }
        _jsCallCallbacks.Clear();

        // A feature callback is removed only while both the feature and its handle are non-null.
        // This is why DisposeAsyncCore calls this method before nulling the feature fields.
        if (_jsSpotlightFeature != null && _jsSpotlightFeatureCallback != null)
        {
            await _acsModule.RemoveCallbackAsync(_jsSpotlightFeature, "spotlightChanged", _jsSpotlightFeatureCallback);
            await _jsSpotlightFeatureCallback.DisposeAsync();
            _jsSpotlightFeatureCallback = null;
        }

        if (_jsDominantSpeakersFeature != null && _jsDominantSpeakersFeatureCallback != null)
        {
            await _acsModule.RemoveCallbackAsync(_jsDominantSpeakersFeature, "dominantSpeakersChanged", _jsDominantSpeakersFeatureCallback);
            await _jsDominantSpeakersFeatureCallback.DisposeAsync();
            _jsDominantSpeakersFeatureCallback = null;
        }

        if (_jsUserFacingDiagnosticsFeatureForMedia != null && _jsUserFacingDiagnosticsFeatureForMediaCallback != null)
        {
            await _acsModule.RemoveCallbackAsync(_jsUserFacingDiagnosticsFeatureForMedia, "diagnosticChanged", _jsUserFacingDiagnosticsFeatureForMediaCallback);
            await _jsUserFacingDiagnosticsFeatureForMediaCallback.DisposeAsync();
            _jsUserFacingDiagnosticsFeatureForMediaCallback = null;
        }

        if (_jsMediaStatsCollector != null && _jsMediaStatsCollectorCallback != null)
        {
            await _acsModule.RemoveCallbackAsync(_jsMediaStatsCollector, "sampleReported", _jsMediaStatsCollectorCallback);
            await _jsMediaStatsCollectorCallback.DisposeAsync();
            _jsMediaStatsCollectorCallback = null;
        }
    }

    /// <summary>
    /// Takes no lock itself. InitializeAsync and OnSpotlightChanged call it while holding _objLock,
    /// and GetSpotlightedParticipantsAsync calls it after releasing it. On a JSException it logs
    /// and returns the entries collected before the failure.
    /// </summary>
    private async Task<List<SpotlightedParticipant>> GetSpotlightedParticipantsInternalAsync()
    {
        List<SpotlightedParticipant> spotlightedParticipants = new();

        try
        {
            if (_jsSpotlightFeature != null)
            {
                // The module helper calls getSpotlightedParticipants on the feature and returns
                // the result as an array of object references.
                var SpotlightedParticipants = await _acsModule.InvokeAsync<IJSObjectReference[]>("getArrayFromMethodCall", _jsSpotlightFeature, "getSpotlightedParticipants");
                foreach (var jsSpotlightedParticipant in SpotlightedParticipants)
                {
                    var jsIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(jsSpotlightedParticipant, "identifier");
                    var id = await _acsModule.GetCommunicationIdentifierId(jsIdentifier);
                    var order = await _acsModule.GetPropertyAsync<int>(jsSpotlightedParticipant, "order");
                    spotlightedParticipants.Add(new SpotlightedParticipant(id, order));
                }
            }
        }
        catch (JSException ex)
        {
            _logger.LogError(ex, "Exception in GetSpotlightedParticipantsInternalAsync");
        }

        return spotlightedParticipants;
    }

    /// <summary>
    /// Returns whether the participant was stored, which decides whether
    /// OnRemoteParticipantsUpdated reports it as added. Every kind other than MicrosoftBot and
    /// Unknown is stored under its Id, and Add throws on a repeated Id.
    /// </summary>
    private bool AddRemoteParticipantToCallRemoteParticipants(IRemoteParticipant remoteParticipant)
    {
        switch (remoteParticipant.Kind)
        {
            case CommunicationIdentifierKind.MicrosoftBot:
            case CommunicationIdentifierKind.Unknown:
                // Bot and unknown participants are excluded.
                return false;
            default:
                _remoteParticipants.Add(remoteParticipant.Id, remoteParticipant);
                return true;
        }
    }

    /// <summary>
    /// Re-reads the scenario from the JS call's info and raises CallScenarioChanged only when the
    /// parsed value differs from the cached one.
    /// </summary>
    private async Task UpdateCallScenarioIfChanged()
    {
        var callScenario = ConvertStringToCallInformationScenario(await _acsModule.GetNestedPropertyAsync<string>(_jsCall, "info", "callScenario"));
        if (CallScenario != callScenario)
        {
            CallScenario = callScenario;
            CallScenarioChanged?.Invoke(this, new CallScenarioChangedEventArgs(CallScenario));
        }
    }

    /// <summary>
    /// Any exception from the nested read is swallowed, and the empty string is returned in its
    /// place.
    /// </summary>
    private async Task<string> GetSharedScreenId()
    {
        string sharedScreenId = string.Empty;

        try
        {
            sharedScreenId = await _acsModule.GetNestedPropertyAsync<string>(_jsCall, "localScreenSharingStream", "source", "id");
        }
        catch { }

        return sharedScreenId;
    }

    /// <summary>
    /// Case-insensitive parse, so "connected" maps to Connected. Enum.TryParse also accepts numeric
    /// strings, so a number parses to that value even when no member has it. Anything unparseable
    /// returns None.
    /// </summary>
    private static CallState ConvertStringToCallState(string state)
    {
        if (!Enum.TryParse(state, true, out CallState callState))
        {
            return CallState.None;
        }

        return callState;
    }

    /// <summary>
    /// Same parsing rules as ConvertStringToCallState, with Unknown for strings that cannot be
    /// parsed.
    /// </summary>
    private static CallInformationScenario ConvertStringToCallInformationScenario(string callScenario)
    {
        if (!Enum.TryParse(callScenario, true, out CallInformationScenario callInformationScenario))
        {
            return CallInformationScenario.Unknown;
        }

        return callInformationScenario;
    }

    /// <summary>
    /// Returns rather than throws, so call sites write "throw DisposedException()" and the compiler
    /// sees the throw.
    /// </summary>
    private static InvalidOperationException DisposedException()
    {
        return new InvalidOperationException($"{nameof(Call)} has been disposed.");
    }

    /// <summary>
    /// Thrown by commands that run before InitializeAsync has set _initialized.
    /// </summary>
    private static InvalidOperationException NotInitializedException()
    {
        return new InvalidOperationException($"{nameof(Call)} has not been initialized properly.");
    }
}
