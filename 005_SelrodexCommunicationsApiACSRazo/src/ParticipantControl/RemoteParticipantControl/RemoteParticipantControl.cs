/*
 * Lets the local participant of a call send remote-control requests to other participants and
 * react to the same requests arriving from them, covering mute and unmute, camera, flashlight and
 * local recording. Outgoing calls go to the request manager, most of them only after the
 * capability manager confirms that the target has that control enabled. Incoming requests enter
 * through the internal Handle methods, which check the local capability, move the matching state
 * manager to a requested state and then either act on the call directly or raise a request event
 * for the app to decide. The Reject methods return that state to Idle.
 */
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.LocalRecording.LocalRecordingParticipantStateManager;
using Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl.Models.RequestMessages;

namespace Selrodex.CommunicationsApi.ACS.RazorLib.Internal.ParticipantControl
{
    /// <summary>
    /// Each of the six managers is handed this instance at construction; the internal Invoke
    /// methods at the end raise the public Updated events for code holding the instance.
    /// </summary>
    internal class RemoteParticipantControl : IRemoteParticipantControl
    {
        #region Private Fields

        private readonly Call _call;
        /// <summary>
        /// Id of the call's own user; the incoming-request handlers use it to look up the
        /// capabilities the local participant itself advertised.
        /// </summary>
        private readonly string _localParticipantId;
        private readonly ParticipantControlCapabilitiesManager _participantControlCapabilitiesManager;
        private readonly LocalRecordingParticipantStateManager _localRecordingParticipantStateManager;
        private readonly ParticipantControlMicrophoneStateManager _participantControlMicrophoneStateManager;
        private readonly ParticipantControlCameraStateManager _participantControlCameraStateManager;
        private readonly ParticipantControlFlashlightStateManager _participantControlFlashlightStateManager;
        private readonly ParticipantControlRequestManager _participantControlRequestManager;
        /// <summary>
        /// Guards Dispose(bool) so the managers are disposed at most once.
        /// </summary>
        private bool _disposed = false;

        #endregion Private Fields



        #region Public Properties

        /// <summary>
        /// Each list property reads the owning manager's list on every access; this class keeps no
        /// list of its own.
        /// </summary>
        public IReadOnlyList<ParticipantControlCapabilities> Capabilities => _participantControlCapabilitiesManager.ParticipantControlCapabilities;

        public IReadOnlyList<LocalRecordingParticipantInfo> LocalRecordingParticipants => _localRecordingParticipantStateManager.LocalRecordingParticipants;

        public IReadOnlyList<ParticipantControlEnabledState> MicrophoneEnabledStates => _participantControlMicrophoneStateManager.MicrophoneEnabledStates;

        public IReadOnlyList<ParticipantControlEnabledState> CameraEnabledStates => _participantControlCameraStateManager.CameraEnabledStates;

        public IReadOnlyList<ParticipantControlEnabledState> FlashlightEnabledStates => _participantControlFlashlightStateManager.FlashlightEnabledStates;

        #endregion Public Properties



        #region Public Events

        public event EventHandler? CapabilitiesUpdated;

        public event EventHandler? LocalRecordingParticipantsUpdated;

        public event EventHandler? MicrophoneEnabledStatesUpdated;

        public event EventHandler? CameraEnabledStatesUpdated;

        public event EventHandler? FlashlightEnabledStatesUpdated;

        /// <summary>
        /// A subscriber here is more than a listener: an incoming request whose capability needs
        /// consent is dropped when its request event has no handler. A microphone mute request is
        /// the one case not gated this way.
        /// </summary>
        public event EventHandler<LocalRecordingRequestReceivedEventArgs>? LocalRecordingRequestReceived;

        public event EventHandler<EnableRequestReceivedEventArgs>? MicrophoneControlRequestReceived;

        public event EventHandler<EnableRequestReceivedEventArgs>? CameraControlRequestReceived;

        public event EventHandler<EnableRequestReceivedEventArgs>? FlashlightControlRequestReceived;

        #endregion Public Events



        #region Constructors

        /// <summary>
        /// Builds the local participant's capabilities from options.Capabilities under the call's
        /// user id and hands them to the capability manager; every manager receives this instance
        /// and the same call.
        /// </summary>
        public RemoteParticipantControl(Call call, ParticipantControlOptions options)
        {
            _call = call;
            _localParticipantId = _call.UserId.Id;

            var localParticipantControlCapabilities = new ParticipantControlCapabilities(_localParticipantId, options.Capabilities);
            _participantControlCapabilitiesManager = new(this, _call, localParticipantControlCapabilities);
            _localRecordingParticipantStateManager = new (this, _call);
            _participantControlMicrophoneStateManager = new(this, _call);
            _participantControlCameraStateManager = new(this, _call);
            _participantControlFlashlightStateManager = new(this, _call);
            _participantControlRequestManager = new(this, _call);
        }

        #endregion Constructors



        #region Public Methods

        #region IDisposable
        /// <summary>
        /// The real cleanup is in Dispose(bool); SuppressFinalize tells the runtime that no
        /// finalizer needs to run for this object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true it disposes the request, capability, local-recording, microphone and
        /// camera managers; with false it only marks the instance disposed. Any later call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _participantControlRequestManager.Dispose();
                    _participantControlCapabilitiesManager.Dispose();
                    _localRecordingParticipantStateManager.Dispose();
                    _participantControlMicrophoneStateManager.Dispose();
                    _participantControlCameraStateManager.Dispose();
                }

                _disposed = true;
            }
        }

        #endregion IDisposable

        #region Mute

        /// <summary>
        /// Mute requests are forwarded without a capability check on the target, unlike unmute and
        /// the camera, flashlight and recording requests below.
        /// </summary>
        public async Task MuteAllRemoteParticipantsAsync()
        {
            await _participantControlRequestManager.MuteAllRemoteParticipantsAsync();
        }

        public async Task MuteRemoteParticipantAsync(CommunicationIdentifier userId)
        {
            await _participantControlRequestManager.MuteRemoteParticipantAsync(userId);
        }

        /// <summary>
        /// Needs the target's MicrophoneControl capability; when HasCapabilityEnabled reports false
        /// the task completes without sending anything and without an error.
        /// </summary>
        public async Task UnmuteRemoteParticipantAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.MicrophoneControl))
            {
                await _participantControlRequestManager.UnmuteRemoteParticipantAsync(userId);
            }
        }

        #endregion Mute



        #region Microphone Control

        /// <summary>
        /// Declines a pending incoming microphone request by returning the microphone state to
        /// Idle; the bool the state manager returns is discarded here.
        /// </summary>
        public async Task RejectMicrophoneControlRequestAsync()
        {
            await _participantControlMicrophoneStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
        }

        #endregion Microphone Control

        #region LocalRecording

        /// <summary>
        /// Sent only when the target reports RecordingControl enabled; by default it asks for local
        /// and remote audio but no screen share.
        /// </summary>
        public async Task SendStartLocalRecordingRequestAsync(CommunicationIdentifier userId, bool localAudio = true, bool remoteAudio = true, bool screenShare = false)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.RecordingControl))
            {
                await _participantControlRequestManager.SendStartLocalRecordingRequestAsync(userId, localAudio, remoteAudio, screenShare);
            }
        }

        public async Task SendStopLocalRecordingRequestAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.RecordingControl))
            {
                await _participantControlRequestManager.SendStopLocalRecordingRequestAsync(userId);
            }
        }

        /// <summary>
        /// Declines a pending incoming recording request by resetting the recording state to Idle.
        /// </summary>
        public async Task RejectLocalRecordingRequestAsync()
        {
            await _localRecordingParticipantStateManager.RemoteRequestUpdateLocalRecordingParticipantRequestStateAsync(LocalRecordingParticipantRequestState.Idle);
        }

        #endregion LocalRecording

        #region Camera

        /// <summary>
        /// Both camera requests need the target's CameraControl capability; otherwise nothing is
        /// sent.
        /// </summary>
        public async Task EnableCameraAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.CameraControl))
            {
                await _participantControlRequestManager.EnableCameraAsync(userId);
            }
        }

        public async Task DisableCameraAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.CameraControl))
            {
                await _participantControlRequestManager.DisableCameraAsync(userId);
            }
        }

        /// <summary>
        /// Resets the camera state to Idle to decline a pending incoming camera request.
        /// </summary>
        public async Task RejectCameraControlRequestAsync()
        {
            await _participantControlCameraStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
        }

        #endregion Camera

        #region Flashlight

        /// <summary>
        /// Flashlight requests are gated on the target's FlashlightControl capability in the same
        /// way.
        /// </summary>
        public async Task EnableFlashlightAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.FlashlightControl))
            {
                await _participantControlRequestManager.EnableFlashlightAsync(userId);
            }
        }

        public async Task DisableFlashlightAsync(CommunicationIdentifier userId)
        {
            if (_participantControlCapabilitiesManager.HasCapabilityEnabled(userId.Id, ParticipantControlCapabilityType.FlashlightControl))
            {
                await _participantControlRequestManager.DisableFlashlightAsync(userId);
            }
        }

        /// <summary>
        /// Resets the flashlight state to Idle to decline a pending incoming flashlight request.
        /// </summary>
        public async Task RejectFlashlightControlRequestAsync()
        {
            await _participantControlFlashlightStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
        }

        #endregion Flashlight

        #endregion Public Methods



        #region Internal Methods

        #region Mute

        /// <summary>
        /// Handles a microphone request from another participant. A disable request is acted on at
        /// once with no capability, consent or state check, while an enable request goes through
        /// the same capability, handler and state checks as the other handlers.
        /// </summary>
        internal async Task HandleMicrophoneEnableMessageAsync(MicrophoneEnableMessage microphoneEnableMessage, string requesterId)
        {
            var isLocalParticipantUnmuted = !_call.IsMuted;

            // Mutes only when asked to disable while unmuted. Example: Enable false and IsMuted
            // false give unmuted true, and true != false, so the call is muted; with IsMuted true
            // the test is false != false, the enable branch is skipped too, and nothing happens.
            if (microphoneEnableMessage.Enable is false && isLocalParticipantUnmuted != microphoneEnableMessage.Enable)
            {
                await _call.MuteAsync();
                // Raised only after MuteAsync has completed.
                _call.InvokeMutedByOthersEvent();
            }
            else if (microphoneEnableMessage.Enable)
            {
                // The lookup's result is not checked; a missing capability leaves
                // participantControlCapability null, and both tests below then come out false.
                _participantControlCapabilitiesManager.TryGetCapability(_localParticipantId, ParticipantControlCapabilityType.MicrophoneControl, out ParticipantControlCapability? participantControlCapability);

                // Example: Enabled true, ConsentRequired true and no subscriber give true &&
                // (false || false), which is false, so the request is dropped before any state
                // changes.
                var shouldHandleMessage = participantControlCapability?.Enabled == true &&
                    (MicrophoneControlRequestReceived is not null || participantControlCapability?.ConsentRequired is false);

                // The && short-circuits, so the microphone state moves to EnableRequested only for
                // requests that passed the checks above; a false result from the state manager
                // also stops the request.
                shouldHandleMessage = shouldHandleMessage && await _participantControlMicrophoneStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.EnableRequested);

                if (shouldHandleMessage)
                {
                    // The ! holds because shouldHandleMessage can only be true when the capability
                    // was found with Enabled true.
                    if (participantControlCapability!.Value.ConsentRequired)
                    {
                        MicrophoneControlRequestReceived?.Invoke(this, new(isEnable: true, requesterId: requesterId));
                    }
                    else
                    {
                        // With no consent needed the microphone is unmuted directly and
                        // MicrophoneControlRequestReceived is not raised.
                        await _call.UnmuteAsync();
                    }
                }
            }
        }

        #endregion Mute



        #region LocalRecording

        /// <summary>
        /// Handles an incoming local-recording request: a stop message or a start message, with
        /// anything else ignored. Each path records the request in the recording state manager
        /// before acting, and a false result from that manager drops the request.
        /// </summary>
        internal async Task HandleLocalRecordingRequestMessageAsync(LocalRecordingRequestMessage localRecordingRequestMessage, string requesterId)
        {
            _participantControlCapabilitiesManager.TryGetCapability(_localParticipantId, ParticipantControlCapabilityType.RecordingControl, out ParticipantControlCapability? participantControlCapability);

            var shouldHandleMessage = participantControlCapability?.Enabled == true &&
                (LocalRecordingRequestReceived is not null || participantControlCapability?.ConsentRequired is false);

            if (shouldHandleMessage)
            {
                // Stop requests are matched by their LocalRecordingRequest value; start requests
                // are recognised below by their runtime type instead.
                if (localRecordingRequestMessage is { LocalRecordingRequest: LocalRecordingRequestMessageType.Stop })
                {
                    shouldHandleMessage = await _localRecordingParticipantStateManager.RemoteRequestUpdateLocalRecordingParticipantRequestStateAsync(LocalRecordingParticipantRequestState.StopRequested);

                    if (shouldHandleMessage)
                    {
                        if (participantControlCapability!.Value.ConsentRequired)
                        {
                            LocalRecordingRequestReceived?.Invoke(this, new(new(LocalRecordingRequestType.Stop), requesterId: requesterId));
                        }
                        else
                        {
                            // Stops directly when consent is not needed; LocalCallRecording is
                            // dereferenced with !, so it must be set whenever such a request can
                            // arrive.
                            await _call.LocalCallRecording!.StopAsync();
                        }
                    }
                }
                else if (localRecordingRequestMessage is StartLocalRecordingRequestMessage startLocalRecordingRequestMessage)
                {
                    // A start needs a matching local stream: a screen-sharing stream when
                    // ScreenShare is set, otherwise the camera stream. The stream found is not
                    // used further; it only decides whether to go on.
                    ILocalVideoStream? localVideoStreamOrDefault = startLocalRecordingRequestMessage.StartLocalRecordingOptions.ScreenShare ?
                        _call.LocalVideoStreams.FirstOrDefault(x => x.IsScreenSharing) :
                        _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream);
                    
                    // With no such stream the start request is dropped before the recording state
                    // changes.
                    if (localVideoStreamOrDefault is not null)
                    {
                        shouldHandleMessage = await _localRecordingParticipantStateManager.RemoteRequestUpdateLocalRecordingParticipantRequestStateAsync(LocalRecordingParticipantRequestState.StartRequested);

                        if (shouldHandleMessage)
                        {
                            var startLocalRecordingOptions = startLocalRecordingRequestMessage.StartLocalRecordingOptions;

                            // Both branches raise LocalRecordingRequestReceived with the requested
                            // audio and screen-share options, so the app gets the start request
                            // whether or not consent is required; this method does not start a
                            // recording itself.
                            if (participantControlCapability!.Value.ConsentRequired)
                            {
                                LocalRecordingRequestReceived?.Invoke(this, new(new(
                                LocalRecordingRequestType.Start,
                                LocalAudio: startLocalRecordingOptions.LocalAudio,
                                RemoteAudio: startLocalRecordingOptions.RemoteAudio,
                                ScreenShare: startLocalRecordingOptions.ScreenShare), requesterId: requesterId));
                            }
                            else
                            {
                                LocalRecordingRequestReceived?.Invoke(this, new(new(
                                LocalRecordingRequestType.Start,
                                LocalAudio: startLocalRecordingOptions.LocalAudio,
                                RemoteAudio: startLocalRecordingOptions.RemoteAudio,
                                ScreenShare: startLocalRecordingOptions.ScreenShare), requesterId: requesterId));
                            }
                        }
                    }
                }
            }
        }

        #endregion LocalRecording

        #region Camera

        /// <summary>
        /// Handles an incoming camera request; the capability and handler check applies to both
        /// enable and disable messages.
        /// </summary>
        internal async Task HandleCameraEnableMessageAsync(CameraEnableMessage cameraEnableMessage, string requesterId)
        {
            _participantControlCapabilitiesManager.TryGetCapability(_localParticipantId, ParticipantControlCapabilityType.CameraControl, out ParticipantControlCapability? participantControlCapability);

            var shouldHandleMessage = participantControlCapability?.Enabled == true &&
                (CameraControlRequestReceived is not null || participantControlCapability?.ConsentRequired is false);

            if (shouldHandleMessage)
            {
                if (cameraEnableMessage.Enable)
                {
                    shouldHandleMessage = await _participantControlCameraStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.EnableRequested);

                    if (shouldHandleMessage)
                    {
                        // Both branches pass the enable request to CameraControlRequestReceived
                        // with isEnable true; this method never turns the camera on itself.
                        if (participantControlCapability!.Value.ConsentRequired)
                        {
                            CameraControlRequestReceived?.Invoke(this, new(isEnable: true, requesterId: requesterId));
                        }
                        else
                        {
                            CameraControlRequestReceived?.Invoke(this, new(isEnable: true, requesterId: requesterId));
                        }
                    }
                }
                else
                {
                    // A disable request first moves the camera state to DisableRequested; a false
                    // result drops it.
                    shouldHandleMessage = await _participantControlCameraStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.DisableRequested);

                    if (shouldHandleMessage)
                    {
                        if (participantControlCapability!.Value.ConsentRequired)
                        {
                            CameraControlRequestReceived?.Invoke(this, new(isEnable: false, requesterId: requesterId));
                        }
                        else
                        {
                            // Without consent, the first local camera stream, if there is one, is
                            // stopped.
                            ILocalVideoStream? localVideoStreamOrDefault = _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream);

                            if (localVideoStreamOrDefault is not null)
                            {
                                await _call.StopLocalVideoStreamAsync(localVideoStreamOrDefault);
                            }

                            // The state goes back to Idle whether or not a camera stream was found
                            // and stopped.
                            await _participantControlCameraStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
                        }
                    }
                }
            }
        }

        #endregion Camera

        #region Flashlight

        /// <summary>
        /// Handles an incoming flashlight request; unlike camera enabling, both switching on and
        /// switching off are carried out here when consent is not required.
        /// </summary>
        internal async Task HandleFlashlightEnableMessageAsync(FlashlightEnableMessage flashlightEnableMessage, string requesterId)
        {
            _participantControlCapabilitiesManager.TryGetCapability(_localParticipantId, ParticipantControlCapabilityType.FlashlightControl, out ParticipantControlCapability? participantControlCapability);

            var shouldHandleMessage = participantControlCapability?.Enabled == true &&
                (FlashlightControlRequestReceived is not null || participantControlCapability?.ConsentRequired is false);

            if (shouldHandleMessage)
            {
                if (flashlightEnableMessage.Enable)
                {
                    shouldHandleMessage = await _participantControlFlashlightStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.EnableRequested);

                    if (shouldHandleMessage)
                    {
                        if (participantControlCapability!.Value.ConsentRequired)
                        {
                            FlashlightControlRequestReceived?.Invoke(this, new(isEnable: true, requesterId: requesterId));
                        }
                        else
                        {
                            // The flashlight is driven through the first local camera stream; with
                            // none present nothing is switched on, but the state is still reset to
                            // Idle below.
                            ILocalVideoStream? localVideoStreamOrDefault = _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream);

                            if (localVideoStreamOrDefault is not null)
                            {
                                await localVideoStreamOrDefault.StartFlashlightAsync();
                            }

                            await _participantControlFlashlightStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
                        }
                    }
                }
                else
                {
                    shouldHandleMessage = await _participantControlFlashlightStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.DisableRequested);

                    if (shouldHandleMessage)
                    {
                        if (participantControlCapability!.Value.ConsentRequired)
                        {
                            FlashlightControlRequestReceived?.Invoke(this, new(isEnable: false, requesterId: requesterId));
                        }
                        else
                        {
                            // Same lookup for switching off; the Idle reset after it runs either
                            // way.
                            ILocalVideoStream? localVideoStreamOrDefault = _call.LocalVideoStreams.FirstOrDefault(x => x.IsLocalVideoStream);

                            if (localVideoStreamOrDefault is not null)
                            {
                                await localVideoStreamOrDefault.StopFlashlightAsync();
                            }

                            await _participantControlFlashlightStateManager.RemoteRequestUpdateParticipantControlEnabledRequestStateAsync(ParticipantControlEnabledRequestState.Idle);
                        }
                    }
                }
            }
        }

        #endregion Flashlight



        #region Invoke Events
        /// <summary>
        /// These methods let code holding this instance raise the public Updated events; each
        /// passes this as the sender and EventArgs.Empty.
        /// </summary>
        internal void InvokeCapabilitiesUpdatedEvent()
        {
            CapabilitiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void InvokeLocalRecordingParticipantsUpdatedEvent()
        {
            LocalRecordingParticipantsUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void InvokeMicrophoneEnabledStatesUpdatedEvent()
        {
            MicrophoneEnabledStatesUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void InvokeCameraEnabledStatesUpdatedEvent()
        {
            CameraEnabledStatesUpdated?.Invoke(this, EventArgs.Empty);
        }

        internal void InvokeFlashlightEnabledStatesUpdatedEvent()
        {
            FlashlightEnabledStatesUpdated?.Invoke(this, EventArgs.Empty);
        }
        #endregion Invoke Events

        #endregion Internal Methods
    }
}
