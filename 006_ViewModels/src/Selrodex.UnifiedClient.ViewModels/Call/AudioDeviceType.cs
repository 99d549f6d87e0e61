/*
 * Audio device kinds; Unknown is first, so it equals default.
 */
namespace Selrodex.UnifiedClient.ViewModels.Call;

public enum AudioDeviceType
{
    Unknown,
    Microphone,
    Speaker,
    CompositeAudioDevice,
    Virtual
}
