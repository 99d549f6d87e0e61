using AutoMapper;

using CAR = Selrodex.CommunicationsApi.ACS.RazorLib;

using USMC = Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Call;

/// <summary>
/// Windows specific implementation of a remote participant control.
/// </summary>
internal class RemoteParticipantControl : IDisposable
{
    #region Member Variables

    /// <summary>
    /// The object used to map between domain models and acs models.
    /// </summary>
    private readonly IMapper _mapper;

    /// <summary>
    /// The call this remote participant is control is associated with.
    /// </summary>
    private readonly Call _call;

    /// <summary>
    /// The underlying communication services remote participant control.
    /// </summary>
    private readonly CAR.IRemoteParticipantControl _acsRemoteParticipantControl;

    /// <summary>
    /// Store the participant control capabilities.
    /// </summary>
    private List<USMC.ParticipantControlCapabilities> _capabilities;

    /// <summary>
    /// Used to store the list of local recording participants.
    /// </summary>
    private List<USMC.LocalRecordingParticipantInfo> _localRecordingParticipants;

    /// <summary>
    /// Used to store the list of microphone enabled states from remote participants.
    /// </summary>
    private List<USMC.ParticipantControlEnabledState> _microphoneEnabledStates;

    /// <summary>
    /// Used to store the list of camera enabled states from remote participants.
    /// </summary>
    private List<USMC.ParticipantControlEnabledState> _cameraEnabledStates;

    /// <summary>
    /// Used to store the list of flashlight enabled states from remote participants.
    /// </summary>
    private List<USMC.ParticipantControlEnabledState> _flashlightEnabledStates;

    /// <summary>
    /// Indicates whether or not dispose has been called on the object.
    /// </summary>
    private bool _disposed;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the capabilities of the participant control.
    /// </summary>
    /// <value>
    /// The capabilities of the participant control.
    /// </value>
    public IReadOnlyList<USMC.ParticipantControlCapabilities> Capabilities => _capabilities.AsReadOnly();

    /// <summary>
    /// Gets the list of local recording participant info for active local recordings.
    /// </summary>
    /// <value>
    /// The list of local recording participant info.
    /// </value>
    public IReadOnlyList<USMC.LocalRecordingParticipantInfo> LocalRecordingParticipants => _localRecordingParticipants.AsReadOnly();

    /// <summary>
    /// Gets the enabled states of the microphone for remote participants.
    /// </summary>
    /// <value>
    /// The enabled states of the microphone for remote participants.
    /// </value>
    public IReadOnlyList<USMC.ParticipantControlEnabledState> MicrophoneEnabledStates => _microphoneEnabledStates.AsReadOnly();

    /// <summary>
    /// Gets the enabled states of the camera for remote participants.
    /// </summary>
    /// <value>
    /// The enabled states of the camera for remote participants.
    /// </value>
    public IReadOnlyList<USMC.ParticipantControlEnabledState> CameraEnabledStates => _cameraEnabledStates.AsReadOnly();

    /// <summary>
    /// Gets the flashlight enabled states for remote participants.
    /// </summary>
    /// <value>
    /// The flashlight enabled states for remote participants.
    /// </value>
    public IReadOnlyList<USMC.ParticipantControlEnabledState> FlashlightEnabledStates => _flashlightEnabledStates.AsReadOnly();

    #endregion

    #region Construction & Destruction

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteParticipantControl" /> class.
    /// </summary>
    /// <param name="mapper">The mapper.</param>
    /// <param name="call">The associated call.</param>
    /// <param name="remoteParticipantControl">The remote participant control.</param>
    public RemoteParticipantControl(IMapper mapper, Call call, CAR.IRemoteParticipantControl remoteParticipantControl)
    {
        _mapper = mapper;
        _call = call;
        _acsRemoteParticipantControl = remoteParticipantControl;

        _acsRemoteParticipantControl.CapabilitiesUpdated += AcsRemoteParticipantControl_CapabilitiesUpdated;

        _acsRemoteParticipantControl.LocalRecordingParticipantsUpdated += AcsRemoteParticipantControl_LocalRecordingParticipantsUpdated;
        _acsRemoteParticipantControl.LocalRecordingRequestReceived += AcsRemoteParticipantControl_LocalRecordingRequestReceived;

        _acsRemoteParticipantControl.MicrophoneEnabledStatesUpdated += AcsRemoteParticipantControl_MicrophoneEnabledStatesUpdated;
        _acsRemoteParticipantControl.MicrophoneControlRequestReceived += AcsRemoteParticipantControl_MicrophoneControlRequestReceived;

        _acsRemoteParticipantControl.CameraEnabledStatesUpdated += AcsRemoteParticipantControl_CameraEnabledStatesUpdated;
        _acsRemoteParticipantControl.CameraControlRequestReceived += AcsRemoteParticipantControl_CameraControlRequestReceived;

        _acsRemoteParticipantControl.FlashlightEnabledStatesUpdated += AcsRemoteParticipantControl_FlashlightEnabledStatesUpdated;
        _acsRemoteParticipantControl.FlashlightControlRequestReceived += AcsRemoteParticipantControl_FlashlightControlRequestReceived;

        _capabilities = [.. _acsRemoteParticipantControl.Capabilities.Select(src => _mapper.Map<USMC.ParticipantControlCapabilities>(src))];
        _localRecordingParticipants = [.. _acsRemoteParticipantControl.LocalRecordingParticipants.Select(src => _mapper.Map<USMC.LocalRecordingParticipantInfo>(src))];
        _microphoneEnabledStates = [.. _acsRemoteParticipantControl.MicrophoneEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];
        _cameraEnabledStates = [.. _acsRemoteParticipantControl.CameraEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];
        _flashlightEnabledStates = [.. _acsRemoteParticipantControl.FlashlightEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];
    }

    /// <summary>
    /// Releases managed and unmanaged resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _acsRemoteParticipantControl.CapabilitiesUpdated -= AcsRemoteParticipantControl_CapabilitiesUpdated;

                _acsRemoteParticipantControl.LocalRecordingParticipantsUpdated -= AcsRemoteParticipantControl_LocalRecordingParticipantsUpdated;
                _acsRemoteParticipantControl.LocalRecordingRequestReceived -= AcsRemoteParticipantControl_LocalRecordingRequestReceived;

                _acsRemoteParticipantControl.MicrophoneEnabledStatesUpdated -= AcsRemoteParticipantControl_MicrophoneEnabledStatesUpdated;
                _acsRemoteParticipantControl.MicrophoneControlRequestReceived -= AcsRemoteParticipantControl_MicrophoneControlRequestReceived;

                _acsRemoteParticipantControl.CameraEnabledStatesUpdated -= AcsRemoteParticipantControl_CameraEnabledStatesUpdated;
                _acsRemoteParticipantControl.CameraControlRequestReceived -= AcsRemoteParticipantControl_CameraControlRequestReceived;

                _acsRemoteParticipantControl.FlashlightEnabledStatesUpdated -= AcsRemoteParticipantControl_FlashlightEnabledStatesUpdated;
                _acsRemoteParticipantControl.FlashlightControlRequestReceived -= AcsRemoteParticipantControl_FlashlightControlRequestReceived;
            }

            _disposed = true;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Sends the start local recording request async.
    /// </summary>
    /// <param name="participantId">The participant identifier to start local recording with.</param>
    /// <param name="localAudio">if set to <c>true</c> [local audio].</param>
    /// <param name="remoteAudio">if set to <c>true</c> [remote audio].</param>
    /// <param name="screenShare">if set to <c>true</c> [screen share].</param>
    /// <returns></returns>
    public async Task SendStartLocalRecordingRequestAsync(string participantId, bool localAudio, bool remoteAudio, bool screenShare)
    {
        await _acsRemoteParticipantControl.SendStartLocalRecordingRequestAsync(CAR.CommunicationIdentifier.Parse(participantId), localAudio, remoteAudio, screenShare);
    }

    /// <summary>
    /// Sends a request to stop local recording async.
    /// </summary>
    /// <param name="participantId">The participant identifier to stop local recording with.</param>
    /// <returns></returns>
    public async Task SendStopLocalRecordingRequestAsync(string participantId)
    {
        await _acsRemoteParticipantControl.SendStopLocalRecordingRequestAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Rejects the local recording request async.
    /// </summary>
    /// <returns></returns>
    public async Task RejectLocalRecordingRequestAsync()
    {
        await _acsRemoteParticipantControl.RejectLocalRecordingRequestAsync();
    }

    /// <summary>
    /// Unmutes the remote participant async.
    /// </summary>
    /// <param name="participantId">The participant identifier to unmute.</param>
    /// <returns></returns>
    public async Task UnmuteRemoteParticipantAsync(string participantId)
    {
        await _acsRemoteParticipantControl.UnmuteRemoteParticipantAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Rejects the microphone control request async.
    /// </summary>
    /// <returns></returns>
    public async Task RejectMicrophoneControlRequestAsync()
    {
        await _acsRemoteParticipantControl.RejectMicrophoneControlRequestAsync();
    }

    /// <summary>
    /// Enables the remote participants camera async.
    /// </summary>
    /// <param name="participantId">The participant identifier.</param>
    /// <returns></returns>
    public async Task EnableRemoteParticipantCameraAsync(string participantId)
    {
        await _acsRemoteParticipantControl.EnableCameraAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Disables the remote participants camera async.
    /// </summary>
    /// <param name="participantId">The participant identifier.</param>
    /// <returns></returns>
    public async Task DisableRemoteParticipantCameraAsync(string participantId)
    {
        await _acsRemoteParticipantControl.DisableCameraAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Rejects the camera control request receied async.
    /// </summary>
    /// <returns></returns>
    public async Task RejectCameraControlRequestAsync()
    {
        await _acsRemoteParticipantControl.RejectCameraControlRequestAsync();
    }

    /// <summary>
    /// Enables the remote participants flashlight async.
    /// </summary>
    /// <param name="participantId">The participant identifier.</param>
    /// <returns></returns>
    public async Task EnableRemoteParticipantFlashlightAsync(string participantId)
    {
        await _acsRemoteParticipantControl.EnableFlashlightAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Disables the remote participants flashlight async.
    /// </summary>
    /// <param name="participantId">The participant identifier.</param>
    /// <returns></returns>
    public async Task DisableRemoteParticipantFlashlightAsync(string participantId)
    {
        await _acsRemoteParticipantControl.DisableFlashlightAsync(CAR.CommunicationIdentifier.Parse(participantId));
    }

    /// <summary>
    /// Rejects the flashlight control request async.
    /// </summary>
    /// <returns></returns>
    public async Task RejectFlashlightControlRequestAsync()
    {
        await _acsRemoteParticipantControl.RejectFlashlightControlRequestAsync();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles the capabilities updated event for the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_CapabilitiesUpdated(object? sender, EventArgs e)
    {
        _capabilities = [.. _acsRemoteParticipantControl.Capabilities.Select(src => _mapper.Map<USMC.ParticipantControlCapabilities>(src))];

        _call.HandleParticipantControlCapabilitiesUpdated();
    }

    /// <summary>
    /// Handles the local recording participants updated event for the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_LocalRecordingParticipantsUpdated(object? sender, EventArgs e)
    {
        _localRecordingParticipants = [.. _acsRemoteParticipantControl.LocalRecordingParticipants.Select(src => _mapper.Map<USMC.LocalRecordingParticipantInfo>(src))];

        _call.HandleLocalRecordingParticipantsUpdated();
    }

    /// <summary>
    /// Handles the local recording request received event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CAR.LocalRecordingRequestReceivedEventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_LocalRecordingRequestReceived(object? sender, CAR.LocalRecordingRequestReceivedEventArgs e)
    {
        var lrr = new USMC.LocalRecordingRequest(
            e.RequesterId,
            _mapper.Map<USMC.LocalRecordingRequestType>(e.LocalRecordingRequest.RequestType),
            e.LocalRecordingRequest.LocalAudio,
            e.LocalRecordingRequest.RemoteAudio,
            e.LocalRecordingRequest.ScreenShare);
        _call.HandleLocalRecordingRequestReceived(lrr);
    }

    /// <summary>
    /// Handles the microphone enabled states updated event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_MicrophoneEnabledStatesUpdated(object? sender, EventArgs e)
    {
        _microphoneEnabledStates = [.. _acsRemoteParticipantControl.MicrophoneEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];

        _call.HandleMicrophoneEnabledStatesUpdated();
    }

    /// <summary>
    /// Handles the microphone control request received event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CAR.EnableRequestReceivedEventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_MicrophoneControlRequestReceived(object? sender, CAR.EnableRequestReceivedEventArgs e)
    {
        _call.HandleMicrophoneControlRequestReceived(new USMC.ParticipantControlEnableRequest(e.RequesterId, e.Enable));
    }

    /// <summary>
    /// Handles the camera enabled states updated event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_CameraEnabledStatesUpdated(object? sender, EventArgs e)
    {
        _cameraEnabledStates = [.. _acsRemoteParticipantControl.CameraEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];

        _call.HandleCameraEnabledStatesUpdated();
    }

    /// <summary>
    /// Handles the camera control request received event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CAR.EnableRequestReceivedEventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_CameraControlRequestReceived(object? sender, CAR.EnableRequestReceivedEventArgs e)
    {
        _call.HandleCameraControlRequestReceived(new USMC.ParticipantControlEnableRequest(e.RequesterId, e.Enable));
    }

    /// <summary>
    /// Handles the flashlight enabled states updated event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_FlashlightEnabledStatesUpdated(object? sender, EventArgs e)
    {
        _flashlightEnabledStates = [.. _acsRemoteParticipantControl.FlashlightEnabledStates.Select(src => _mapper.Map<USMC.ParticipantControlEnabledState>(src))];

        _call.HandleFlashlightEnabledStatesUpdated();
    }

    /// <summary>
    /// Handles the flashlight control request received event from the Acs participant control.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="CAR.EnableRequestReceivedEventArgs" /> instance containing the event data.</param>
    private void AcsRemoteParticipantControl_FlashlightControlRequestReceived(object? sender, CAR.EnableRequestReceivedEventArgs e)
    {
        _call.HandleFlashlightControlRequestReceived(new USMC.ParticipantControlEnableRequest(e.RequesterId, e.Enable));
    }

    #endregion
}
