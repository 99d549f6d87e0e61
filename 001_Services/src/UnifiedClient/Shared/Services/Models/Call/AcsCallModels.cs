using Azure.Communication.Chat;
using System;
using System.Linq;

namespace Selrodex.UnifiedClient.Services.Models.Call
{
    public enum CallState
    {
        /// <summary>
        /// Call is disconnected.
        /// </summary>
        Disconnected = 0,
        /// <summary>
        /// Call is accepting.
        /// </summary>
        Accepting = 1,
        /// <summary>
        /// Call is connecting.
        /// </summary>
        Connecting = 2,
        /// <summary>
        /// Call is ringing.
        /// </summary>
        Ringing = 3,
        /// <summary>
        /// Call is in lobby.
        /// </summary>
        InLobby = 4,
        /// <summary>
        /// Call is in connected state.
        /// </summary>
        Connected = 5,
        /// <summary>
        /// Call is disconnecting.
        /// </summary>
        Disconnecting = 6,
    }

    public enum MediaStreamType
    {
        /// <summary>
        /// Video for each camera, frame stream type raw.
        /// </summary>
        Video = 0,
        /// <summary>
        /// Stream for screen sharing, frame stream type raw.
        /// </summary>
        ScreenSharing = 1, 
        /// <summary>
        /// Live stream, frame stream type H264 encoded
        /// Not supported for raw media use: <see cref="MediaStreamType.RawMedia"/>
        /// </summary>
        LiveStream = 2, 

        RawMedia = 3,
        Audio = 4,
    }

    public enum RemoteParticipantState
    {
        /// <summary>
        /// The RemoteParticipantState is idle
        /// </summary>
        Idle,

        /// <summary>
        /// The endpoint is attempting to connect
        /// </summary>
        Connecting,
        /// <summary>
        /// The endpoint is ringing
        /// </summary>
        Ringing,
        /// <summary>
        /// The endpoint is in the call
        /// </summary>
        Connected,
        /// <summary>
        /// The endpoint is in the lobby
        /// </summary>
        InLobby,
        /// <summary>
        /// The endpoint has disconnected from the call
        /// </summary>
        Disconnected
    }

    public enum RecordingRequestState
    {
        Idle,
        Busy
    }

    public enum LocalRecordingRequestType
    {
        Start,
        Stop,
    }

    public enum LocalRecordingParticipantRequestState
    {
        Idle,
        StartRequested,
        StopRequested,
    }

    public enum ParticipantControlEnabledRequestState
    {
        Idle,
        EnableRequested,
        DisableRequested,
    }

    /// <summary>
    /// Enum for scaling mode of a video renderer.
    /// </summary>
    public enum ScalingMode
    {
        /// <summary>
        /// The video is invoked to stretch. The video will stretch and be distorted beyond default
        /// size to fit the available space.
        /// </summary>
        Stretch = 0,
        /// <summary>
        /// The video is invoked to crop size to fill container
        /// If the given space is larger than the video, size is set so the video fills the entire parent,
        /// cropping as necessary.
        /// </summary>
        Crop = 1,
        /// <summary>
        /// The video is invoked to fit to fill.
        /// If the video is bigger, fit the video to the given space. This can cause the
        /// video to appear smaller than the default for its frame size.
        /// </summary>
        Fit = 2
    }

    public enum RegistrationState
    {
        Unregistered,
        Registering,
        Unregistering,
        Registered
    }

    public enum ParticipantControlCapabilityType
    {
        MicrophoneControl,
        CameraControl,
        RecordingControl,
        FlashlightControl
    }

    public enum AudioDeviceType
    {
        Unknown,
        Microphone,
        Speaker,
        CompositeAudioDevice,
        Virtual
    }

    public enum VideoDeviceType
    {
        Unknown,
        UsbCamera,
        CaptureAdapter,
        Virtual
    }


    public enum CommunicationIdentifierKind
    {
        CommunicationUser = 0,
        PhoneNumber = 1,
        MicrosoftTeamsUser = 2,
        MicrosoftBot = 3,
        Unknown = 4
    }

    public enum CaptionSource
    {
        AcsSpoken,
        AcsCaption,
        CustomRecognized,
        CustomTranslated
    }

    public enum CaptionResultType
    {
        Partial,
        Final,
        Unknown,
    }

    public enum SpotlightImageLoadStatus
    {
        Loading,
        Loaded,
        UnknownError,
        NotFound,
        AccessDenied
    }

    public enum CallInformationScenario
    {
        P2P,
        Multiparty,
        Unknown
    }
}
