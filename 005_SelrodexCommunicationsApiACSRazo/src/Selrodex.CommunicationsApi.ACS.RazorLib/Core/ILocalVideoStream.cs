/*
 * Contract for the local camera or screen-share stream. It can switch to another video device,
 * which raises VideoSourceChanged. It can also drive a flashlight whose support and on-state each
 * have their own change event.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface ILocalVideoStream : IVideoStream
{
    string Id { get; }
    VideoDeviceInfo VideoSource { get; }
    
    bool IsScreenSharing { get; }
    bool IsFlashlightEnabled { get; }
    bool IsFlashlightSupported { get; }
    bool IsLocalVideoStream { get; }

    event EventHandler? FlashlightEnabledChanged;
    event EventHandler? FlashlightSupportedChanged;
    event EventHandler<VideoSourceChangedEventArgs>? VideoSourceChanged;

    Task<bool> SwitchSourceAsync(VideoDeviceInfo videoDeviceInfo);

    Task StartFlashlightAsync();
    Task StopFlashlightAsync();
}
