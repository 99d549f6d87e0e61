/*
 * Public enum classifying audio devices by kind, with explicit values 0 to 4; Unknown is 0, so an
 * unset value reads as Unknown.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

/// <summary>
/// The type of audio device.
/// </summary>
public enum AudioDeviceType
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    Unknown = 0,
    Microphone = 1,
    Speaker = 2,
    CompositeAudioDevice = 3,
    Virtual = 4,
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
