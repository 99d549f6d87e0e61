/*
 * Declares a device-settings contract: camera, microphone and speaker lists, the current selection
 * of each, and one async command per device kind that takes a device of the matching info type.
 * The selections have no setter, and the commands are the only members here that accept a device.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IDeviceSettingsViewModel
    {
        Task InitializeAsync();
        List<VideoDeviceInfo> Cameras { get; }
        List<AudioDeviceInfo> Microphones { get; }
        List<AudioDeviceInfo> Speakers { get; }
        bool IsSpeakerSelectionAvailable { get; }
        /// <summary>
        /// Nullable, so there may be no selected camera; the select commands also accept a null
        /// argument.
        /// </summary>
        VideoDeviceInfo? SelectedCamera { get; }
        AudioDeviceInfo? SelectedMicrophone { get; }
        AudioDeviceInfo? SelectedSpeaker { get; }
        IAsyncRelayCommand<VideoDeviceInfo?> SelectCameraCommand { get; }
        IAsyncRelayCommand<AudioDeviceInfo?> SelectMicrophoneCommand { get; }
        IAsyncRelayCommand<AudioDeviceInfo?> SelectSpeakerCommand { get; }
    }
    /// <summary>
    /// Unknown is the first member, so it is the enum's default value.
    /// </summary>
    public enum VideoDeviceType
    {
        Unknown,
        UsbCamera,
        CaptureAdapter,
        Virtual
    }
}
