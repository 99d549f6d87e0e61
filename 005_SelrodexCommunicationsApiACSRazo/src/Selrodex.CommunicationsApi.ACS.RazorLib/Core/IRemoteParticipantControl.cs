/*
 * Contract for requesting control over other participants' microphone, camera, flashlight and
 * local recording. The sending side calls the Mute, Enable, Disable and Send methods with a
 * participant identifier. The receiving side learns of a request through the matching
 * RequestReceived event and can answer with the matching Reject method. Capability and
 * enabled-state lists are exposed read-only, each paired with its own Updated event.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IRemoteParticipantControl
{
    event EventHandler<EnableRequestReceivedEventArgs> CameraControlRequestReceived;
    event EventHandler CameraEnabledStatesUpdated;
    event EventHandler CapabilitiesUpdated;
    event EventHandler<EnableRequestReceivedEventArgs> FlashlightControlRequestReceived;
    event EventHandler FlashlightEnabledStatesUpdated;

    event EventHandler LocalRecordingParticipantsUpdated;
    event EventHandler<LocalRecordingRequestReceivedEventArgs> LocalRecordingRequestReceived;
    event EventHandler<EnableRequestReceivedEventArgs> MicrophoneControlRequestReceived;
    event EventHandler MicrophoneEnabledStatesUpdated;
    
    IReadOnlyList<ParticipantControlCapabilities> Capabilities { get; }

    IReadOnlyList<ParticipantControlEnabledState> CameraEnabledStates { get; }

    IReadOnlyList<ParticipantControlEnabledState> FlashlightEnabledStates { get; }

    IReadOnlyList<LocalRecordingParticipantInfo> LocalRecordingParticipants { get; }

    IReadOnlyList<ParticipantControlEnabledState> MicrophoneEnabledStates { get; }

    /// <summary>
    /// Unlike the other sending methods, this one takes no participant identifier.
    /// </summary>
    Task MuteAllRemoteParticipantsAsync();

    Task MuteRemoteParticipantAsync(CommunicationIdentifier userId);

    Task UnmuteRemoteParticipantAsync(CommunicationIdentifier userId);
    Task RejectMicrophoneControlRequestAsync();

    /// <summary>
    /// With the defaults, the recipient is asked to record local and remote audio without screen
    /// share.
    /// </summary>
    Task SendStartLocalRecordingRequestAsync(CommunicationIdentifier userId, bool localAudio = true, bool remoteAudio = true, bool screenShare = false);
    Task SendStopLocalRecordingRequestAsync(CommunicationIdentifier userId);
    Task RejectLocalRecordingRequestAsync();

    Task EnableCameraAsync(CommunicationIdentifier userId);
    Task DisableCameraAsync(CommunicationIdentifier userId);
    Task RejectCameraControlRequestAsync();

    /// <summary>
    /// <para>Initiate request to communicate with recipient. Set it's 'State.Flashlight.Enabled'</para>
    /// <para>Causes recipient's 'StateRequestReceived' event to fire</para>
    /// </summary>
    Task EnableFlashlightAsync(CommunicationIdentifier userId);
    Task DisableFlashlightAsync(CommunicationIdentifier userId);

    Task RejectFlashlightControlRequestAsync();
}
