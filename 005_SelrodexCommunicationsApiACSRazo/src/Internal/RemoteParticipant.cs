/*
 * Mirrors a JavaScript remote call participant in .NET and keeps its name, id, mute, speaking,
 * state, kind and video streams current. The factory builds an instance and runs InitializeAsync,
 * which registers five script callbacks, reads the starting property values and wraps existing
 * video streams. The script then calls the JSInvokable handlers, which reread or convert values
 * under a shared lock and raise the matching event only after the lock is released. Mute and
 * spotlight requests are sent through the owning Call. Disposal removes the callbacks before it
 * releases the video streams and references.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal
{
    using Microsoft.JSInterop;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents a user who is a remote participant in a <see cref="Call"/>.
    /// </summary>
    internal class RemoteParticipant : IRemoteParticipant
    {
        /// <summary>
        /// Callback references keyed by the JavaScript event name they were registered for, kept so
        /// RemoveCallbacks can unregister each one.
        /// </summary>
        private readonly Dictionary<string, IJSObjectReference> _jsRemoteParticipantCallbacks = [];
        /// <summary>
        /// Wrapped video streams keyed by the stream id as a string, for example id 3 is stored
        /// under "3".
        /// </summary>
        private readonly Dictionary<string, IRemoteVideoStream> _videoStreams = [];
        /// <summary>
        /// SemaphoreSlim is not reentrant, so code holding this lock must not call another method
        /// here that also takes it.
        /// </summary>
        private readonly SemaphoreSlim _objLock = new(1, 1);

        private readonly AcsModule _acsModule;
        private readonly IJSObjectReference _jsRemoteParticipant;
        private readonly Call _call;
        /// <summary>
        /// One reference to this object, shared by every callback registration and disposed only
        /// after the callbacks are removed.
        /// </summary>
        private readonly DotNetObjectReference<RemoteParticipant> _thisDotNetRef;
        private bool _disposed;
        private bool _initialized;

        /// <summary>
        /// Occurs each time the display name is changed in a call.
        /// </summary>
        public event EventHandler<DisplayNameChangedEventArgs>? DisplayNameChanged;

        /// <summary>
        /// Occurs each time the participant's mute state is changed in a call.
        /// </summary>
        public event EventHandler<RemoteParticipantMutedChangedEventArgs>? MutedChanged;

        /// <summary>
        /// Occurs each time the participant's speaking state is changed in a call.
        /// </summary>
        public event EventHandler<RemoteParticipantSpeakingChangedEventArgs>? SpeakingChanged;

        /// <summary>
        /// Occurs each time the participant's state in a call is changed.
        /// </summary>
        public event EventHandler<RemoteParticipantStateChangedEventArgs>? StateChanged;

        /// <summary>
        /// Occurs each time the participant's video streams have changed.
        /// </summary>
        public event EventHandler<VideoStreamsUpdatedEventArgs>? VideoStreamsUpdated;

        /// <summary>
        /// The display name if it is set.
        /// </summary>
        public string DisplayName { get; private set; } = "";

        /// <summary>
        /// The Id of this participant.
        /// </summary>
        public string Id { get; private set; } = "";

        /// <summary>
        /// The participant's mute state.
        /// </summary>
        public bool IsMuted { get; private set; }

        /// <summary>
        /// The participant's speaking state.
        /// </summary>
        public bool IsSpeaking { get; private set; }

        /// <summary>
        /// The participant's kind.
        /// </summary>
        public CommunicationIdentifierKind Kind { get; private set; } = CommunicationIdentifierKind.Unknown;

        /// <summary>
        /// The state the participant has in a call.
        /// </summary>
        public RemoteParticipantState State { get; private set; }

        /// <summary>
        /// Collection of the remote participant's video streams.
        /// </summary>
        public IReadOnlyDictionary<string, IRemoteVideoStream> VideoStreams => _videoStreams.AsReadOnly();

        /// <summary>
        /// Constructor
        /// </summary>
        private RemoteParticipant(AcsModule acsModule, IJSObjectReference jsRemoteParticipant, Call call)
        {
            // The constructor makes no script calls; property values stay at their defaults until
            // InitializeAsync runs through the factory.
            _acsModule = acsModule;
            _jsRemoteParticipant = jsRemoteParticipant;
            _call = call;
            _thisDotNetRef = DotNetObjectReference.Create(this);
        }

        public async ValueTask DisposeAsync()
        {
            // Perform async cleanup.
            await DisposeAsyncCore().ConfigureAwait(false);

            // Suppress GC for this object.
            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (!_disposed)
            {
                // Callbacks are removed first, so the script stops invoking handlers on an object
                // whose streams and references are being released.
                await RemoveCallbacks().ConfigureAwait(false);

                // The loop walks a copied list, so the dictionary can change while each stream is
                // disposed without breaking the enumeration.
                foreach (var videoStream in new List<IRemoteVideoStream>(_videoStreams.Values))
                {
                    await ((RemoteVideoStream)videoStream).DisposeAsync().ConfigureAwait(false);
                }
                _videoStreams.Clear();

                await _jsRemoteParticipant.DisposeAsync().ConfigureAwait(false);
                // Released last, after no registered callback can still target it.
                _thisDotNetRef.Dispose();
                _disposed = true;
            }
        }

        /// <summary>
        /// The only way to obtain an instance, so callers never see one whose properties have not
        /// been loaded.
        /// </summary>
        public static async Task<IRemoteParticipant> CreateRemoteParticipantAsync(AcsModule acsModule, IJSObjectReference jsRemoteParticipant, Call call)
        {
            var remoteParticipant = new RemoteParticipant(acsModule, jsRemoteParticipant, call);
            await remoteParticipant.InitializeAsync();
            return remoteParticipant;
        }

        private async Task InitializeAsync()
        {
            try
            {
                await _objLock.WaitAsync();
                // The flag makes a repeated call do nothing instead of registering the callbacks a
                // second time.
                if (!_initialized)
                {
                    // Callbacks are registered before the values are read, so a change made during
                    // the reads still reaches a handler; handlers wait on the lock until
                    // initialization ends.
                    await AddCallbacks(_thisDotNetRef);

                    var jsRemoteParticipantIdentifier = await _acsModule.GetPropertyAsync<IJSObjectReference>(_jsRemoteParticipant, "identifier");
                    DisplayName = await _acsModule.GetPropertyAsync<string>(_jsRemoteParticipant, "displayName");
                    // The id comes from the identifier object, not from the participant itself.
                    Id = await _acsModule.GetCommunicationIdentifierId(jsRemoteParticipantIdentifier);
                    IsMuted = await _acsModule.GetPropertyAsync<bool>(_jsRemoteParticipant, "isMuted");
                    IsSpeaking = await _acsModule.GetPropertyAsync<bool>(_jsRemoteParticipant, "isSpeaking");
                    // State and kind arrive as strings; unknown values fall back to Idle and
                    // Unknown.
                    State = ConvertStringToRemoteParticipantState(await _acsModule.GetPropertyAsync<string>(_jsRemoteParticipant, "state"));
                    Kind = ConvertStringToCommunicationIdentifierKind(await _acsModule.GetPropertyAsync<string>(jsRemoteParticipantIdentifier, "kind"));

                    var jsRemoteVideoStreams = await _acsModule.GetArrayPropertyAsync(_jsRemoteParticipant, "videoStreams");
                    foreach (var jsRemoteVideoStream in jsRemoteVideoStreams)
                    {
                        // A null result is skipped, so the dictionary holds only the streams that
                        // were created.
                        var remoteVideoStream = await RemoteVideoStream.CreateRemoteVideoStreamAsync(_acsModule, jsRemoteVideoStream, this, _call.ActiveRemoteVideoStreamManager);
                        if (remoteVideoStream != null)
                        {
                            // Dictionary.Add throws if the script reports two streams with the
                            // same id.
                            _videoStreams.Add(remoteVideoStream.Id.ToString(), remoteVideoStream);
                        }
                    }

                    _initialized = true;
                }
            }
            finally
            {
                _objLock.Release();
            }
        }

        /// <summary>
        /// Mutes the participant's microphone.
        /// </summary>
        public async Task MuteAsync()
        {
            try
            {
                await _objLock.WaitAsync();
                // Like the spotlight methods, this returns without doing anything when the
                // participant is disposed or not yet initialized.
                if (_disposed)
                {
                    return;
                }

                if (!_initialized)
                {
                    return;
                }

                // In a multiparty call the mute goes through the call's participant control using
                // this participant's kind and id; otherwise mute is invoked directly on the script
                // object.
                if (_call.CallScenario == CallInformationScenario.Multiparty)
                {
                    await _call.RemoteParticipantControl.MuteRemoteParticipantAsync(new CommunicationIdentifier(Kind, Id));
                }
                else
                {
                    await _jsRemoteParticipant.InvokeVoidAsync("mute");
                }
            }
            finally
            {
                _objLock.Release();
            }
        }

        public async Task StartSpotlightAsync()
        {
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                if (!_initialized)
                {
                    return;
                }

                // Sends a one-element list holding this participant's identifier.
                await _call.StartSpotlightRemoteParticipantsAsync([new CommunicationIdentifierInternal(Kind, Id)]);
            }
            finally
            {
                _objLock.Release();
            }
        }

        public async Task StopSpotlightAsync()
        {
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                if (!_initialized)
                {
                    return;
                }

                await _call.StopSpotlightRemoteParticipantsAsync([new CommunicationIdentifierInternal(Kind, Id)]);
            }
            finally
            {
                _objLock.Release();
            }
        }

        [JSInvokable("OnStateChanged")]
        public async Task OnStateChanged(string participantState)
        {
            // The event is raised after the lock is released, so a handler may call MuteAsync or
            // another locked method without deadlocking.
            var changed = false;
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                var participantStateResult = ConvertStringToRemoteParticipantState(participantState);
                // Reporting the same state again raises no event.
                if (participantStateResult != State)
                {
                    State = participantStateResult;
                    changed = true;
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed)
            {
                StateChanged?.Invoke(this, new(State));
            }
        }

        [JSInvokable("OnDisplayNameChanged")]
        public async Task OnDisplayNameChanged()
        {
            var changed = false;
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                // The callback carries no value, so the current name is read back from the script
                // object.
                var newDisplayName = await _acsModule.GetPropertyAsync<string>(_jsRemoteParticipant, "displayName");
                if (newDisplayName != DisplayName)
                {
                    DisplayName = newDisplayName;
                    changed = true;
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed)
            {
                DisplayNameChanged?.Invoke(this, new(DisplayName));
            }
        }

        [JSInvokable("OnIsMutedChanged")]
        public async Task OnIsMutedChanged()
        {
            var changed = false;
            try
            {
                // Same pattern as the display name handler: reread the value under the lock,
                // compare it, and raise the event only on a real change.
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                var newIsMuted = await _acsModule.GetPropertyAsync<bool>(_jsRemoteParticipant, "isMuted");
                if (newIsMuted != IsMuted)
                {
                    IsMuted = newIsMuted;
                    changed = true;
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed)
            {
                MutedChanged?.Invoke(this, new(IsMuted));
            }
        }

        [JSInvokable("OnIsSpeakingChanged")]
        public async Task OnIsSpeakingChanged()
        {
            var changed = false;
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                // Same compare-then-raise pattern as the mute handler.
                var newIsSpeaking = await _acsModule.GetPropertyAsync<bool>(_jsRemoteParticipant, "isSpeaking");
                if (newIsSpeaking != IsSpeaking)
                {
                    IsSpeaking = newIsSpeaking;
                    changed = true;
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changed)
            {
                SpeakingChanged?.Invoke(this, new(IsSpeaking));
            }
        }

        /// <summary>
        /// Added and removed streams are read from the script's event args; the event is raised
        /// once, after the lock is released, with both lists and only if one of them is non-empty.
        /// </summary>
        [JSInvokable("OnVideoStreamsUpdated")]
        public async Task OnVideoStreamsUpdated(IJSObjectReference jsVideoStreamsUpdatedEventArgs)
        {
            var changes = false;
            var added = new List<IRemoteVideoStream>();
            var removed = new List<IRemoteVideoStream>();
            try
            {
                await _objLock.WaitAsync();
                if (_disposed)
                {
                    return;
                }

                var jsAddedVideoStreams = await _acsModule.GetArrayPropertyAsync(jsVideoStreamsUpdatedEventArgs, "added");
                var jsRemovedVideoStreams = await _acsModule.GetArrayPropertyAsync(jsVideoStreamsUpdatedEventArgs, "removed");

                // Added streams are wrapped and stored under their id string; a duplicate id makes
                // Add throw, and the lock is still released by the finally block.
                foreach (var jsAddedVideoStream in jsAddedVideoStreams)
                {
                    var remoteVideoStream = await RemoteVideoStream.CreateRemoteVideoStreamAsync(_acsModule, jsAddedVideoStream, this, _call.ActiveRemoteVideoStreamManager);
                    if (remoteVideoStream != null)
                    {
                        _videoStreams.Add(remoteVideoStream.Id.ToString(), remoteVideoStream);
                        added.Add(remoteVideoStream);
                        changes = true;
                    }
                }

                foreach (var jsRemovedVideoStream in jsRemovedVideoStreams)
                {
                    // A removed entry whose id is null is skipped, and its reference is not
                    // disposed here.
                    if (!await _acsModule.IsPropertyNullAsync(jsRemovedVideoStream, "id"))
                    {
                        var id = await _acsModule.GetPropertyAsync<int>(jsRemovedVideoStream, "id");

                        // Only streams this participant already tracks are disposed and reported;
                        // an unknown id still has its script reference disposed below.
                        if (_videoStreams.TryGetValue(id.ToString(), out var remoteVideoStream))
                        {
                            _videoStreams.Remove(id.ToString());
                            await ((RemoteVideoStream)remoteVideoStream).DisposeAsync();
                            removed.Add(remoteVideoStream);
                            changes = true;
                        }
                        await jsRemovedVideoStream.DisposeAsync();
                        remoteVideoStream = null;
                    }
                }
            }
            finally
            {
                _objLock.Release();
            }

            if (changes)
            {
                VideoStreamsUpdated?.Invoke(this, new(added, removed));
            }
        }

        /// <summary>
        /// Registers the five script events against this object and stores each callback reference
        /// under its event name; the handler names passed must match the JSInvokable names.
        /// </summary>
        private async Task AddCallbacks(DotNetObjectReference<RemoteParticipant> dotNetRef)
        {
            var jsStateChangedCallback = await _acsModule.AddCallbackAsync(_jsRemoteParticipant, "stateChanged", dotNetRef, nameof(OnStateChanged));
            _jsRemoteParticipantCallbacks.Add("stateChanged", jsStateChangedCallback);

            var jsDisplayNameChanged = await _acsModule.AddCallbackAsync(_jsRemoteParticipant, "displayNameChanged", dotNetRef, nameof(OnDisplayNameChanged));
            _jsRemoteParticipantCallbacks.Add("displayNameChanged", jsDisplayNameChanged);

            var jsIsMutedChanged = await _acsModule.AddCallbackAsync(_jsRemoteParticipant, "isMutedChanged", dotNetRef, nameof(OnIsMutedChanged));
            _jsRemoteParticipantCallbacks.Add("isMutedChanged", jsIsMutedChanged);

            var jsIsSpeakingChanged = await _acsModule.AddCallbackAsync(_jsRemoteParticipant, "isSpeakingChanged", dotNetRef, nameof(OnIsSpeakingChanged));
            _jsRemoteParticipantCallbacks.Add("isSpeakingChanged", jsIsSpeakingChanged);

            var jsVideoStreamsUpdatedChanged = await _acsModule.AddCallbackAsync(_jsRemoteParticipant, "videoStreamsUpdated", dotNetRef, nameof(OnVideoStreamsUpdated));
            _jsRemoteParticipantCallbacks.Add("videoStreamsUpdated", jsVideoStreamsUpdatedChanged);
        }

        /// <summary>
        /// Each stored callback is unregistered by its event name and then disposed; the dictionary
        /// is cleared after the loop because it cannot be changed during enumeration.
        /// </summary>
        private async Task RemoveCallbacks()
        {
            foreach (var callbackKVP in _jsRemoteParticipantCallbacks)
            {
                var eventDescription = callbackKVP.Key;
                var jsCallback = callbackKVP.Value;

                await _acsModule.RemoveCallbackAsync(_jsRemoteParticipant, eventDescription, jsCallback);
                await jsCallback.DisposeAsync();
            }

            _jsRemoteParticipantCallbacks.Clear();
        }

        /// <summary>
        /// Parsing ignores case, and any value that does not parse, including null, becomes Idle.
        /// </summary>
        private static RemoteParticipantState ConvertStringToRemoteParticipantState(string state)
        {
            if (!Enum.TryParse<RemoteParticipantState>(state, true, out var result))
            {
                return RemoteParticipantState.Idle;
            }
            return result;
        }

        /// <summary>
        /// Parsing ignores case; a string that matches no member, or null, gives Unknown.
        /// </summary>
        private static CommunicationIdentifierKind ConvertStringToCommunicationIdentifierKind(string kind)
        {
            if (!Enum.TryParse<CommunicationIdentifierKind>(kind, true, out var result))
            {
                return CommunicationIdentifierKind.Unknown;
            }
            return result;
        }
    }
}
