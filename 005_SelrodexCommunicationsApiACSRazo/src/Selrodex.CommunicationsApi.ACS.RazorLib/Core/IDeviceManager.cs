using Microsoft.JSInterop;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IDeviceManager
{
    bool IsSpeakerSelectionAvailable { get; }

    IReadOnlyList<AudioDeviceInfo> Microphones { get; }

    AudioDeviceInfo SelectedMicrophone { get; }

    AudioDeviceInfo? SelectedSpeaker { get; }

    IReadOnlyList<AudioDeviceInfo> Speakers { get; }

    /// <summary>
    /// Occurs when microphones or speakers are updated.
    /// </summary>
    event EventHandler<AudioDevicesUpdatedEventArgs> AudioDevicesUpdated;

    /// <summary>
    /// Occurs when user has selected a different microphone.
    /// </summary>
    event EventHandler SelectedMicrophoneChanged;

    /// <summary>
    /// Occurs when user has selected a different speaker.
    /// </summary>
    event EventHandler SelectedSpeakerChanged;

    /// <summary>
    /// Occurs when video devices are updated.
    /// </summary>
    event EventHandler<VideoDevicesUpdatedEventArgs> VideoDevicesUpdated;

    IReadOnlyList<VideoDeviceInfo> VideoDevices { get; }

    /// <summary>
    /// If audio/video permissions have already been applied, return an empty resultant object.
    /// Otherwise, ask for permissions and return the result.
    /// </summary>
    Task<DevicePermissionResult> AskDevicePermissionsAsync(bool audio, bool video);

    Task<IJSObjectReference> CreateLocalVideoStreamJSObjectReferenceAsync(VideoDeviceInfo videoDeviceInfo);

    Task<IJSObjectReference> CreateLocalVideoStreamJSObjectReferenceAsync(IRawMediaStream rawMediaStream);

    Task<ICloseableLocalVideoStream> CreateLocalVideoStreamPreviewAsync(VideoDeviceInfo videoDeviceInfo, CreateViewOptions defaultViewOptions = null!);
    
    Task<ICloseableLocalVideoStream> CreateLocalVideoStreamPreviewAsync(IRawMediaStream rawMediaStream, CreateViewOptions defaultViewOptions = null!);

    Task SelectMicrophoneAsync(AudioDeviceInfo microphoneDevice);

    Task SelectSpeakerAsync(AudioDeviceInfo speakerDevice);
}
