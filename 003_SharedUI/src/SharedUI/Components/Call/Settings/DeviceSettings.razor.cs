/*
 * Renders camera, microphone and optional speaker pickers bound to an injected device view model,
 * with a camera preview between the camera and microphone pickers. Each option wraps one device
 * info from the view model's lists in a small class whose Equals compares the wrapped device.
 * Because of this, the selected value, rebuilt on every read, still matches one of the options,
 * which are also rebuilt on every render. Choosing an option passes the wrapped device info to the
 * matching select command, and each picker is disabled when its command's CanExecute returns false
 * for a null argument. The view model is bound in OnInitialized and initialized asynchronously in
 * OnInitializedAsync.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;

public class DeviceSettings : NowComponent, IDisposable
{
	/// <summary>
	/// Passed straight through to CameraPreview; the dialog wrapper sets it to true.
	/// </summary>
	[Parameter]
	public bool ShowCameraPreview { get; set; }

	[Inject]
	private IDeviceSettingsViewModel deviceSettingsViewModel { get; set; }

	/// <summary>
	/// A new wrapper on each read, so nothing is cached here. The select matches it to an option by
	/// the value-based Equals, not by reference.
	/// </summary>
	private CameraDevice _selectedCamera => new CameraDevice(deviceSettingsViewModel.SelectedCamera, deviceSettingsViewModel);

	private MicrophoneDevice _selectedMicrophone => new MicrophoneDevice(deviceSettingsViewModel.SelectedMicrophone, deviceSettingsViewModel);

	private SpeakerDevice _selectedSpeaker => new SpeakerDevice(deviceSettingsViewModel.SelectedSpeaker, deviceSettingsViewModel);

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MudPaper>(0);
		__builder.AddComponentParameter(1, "Class", (object)"px-4");
		__builder.AddComponentParameter(2, "Elevation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(0));
		__builder.AddAttribute(3, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder2)
		{
			__builder2.OpenComponent<MudSelect<CameraDevice>>(4);
			__builder2.AddComponentParameter(5, "id", (object)BuildId("selectedCamera"));
			__builder2.AddComponentParameter(6, "Class", (object)"mt-4");
			__builder2.AddComponentParameter(7, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Strings.Camera));
			__builder2.AddComponentParameter(8, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
			__builder2.AddComponentParameter(9, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<CameraDevice>(_selectedCamera));
			// An EventCallback created with this component as receiver rerenders the component
			// after the handler is invoked, so the picker shows the view model's new selection.
			__builder2.AddComponentParameter(10, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<CameraDevice>>(EventCallback.Factory.Create<CameraDevice>(this, new Action<CameraDevice>(Camera_OnValueChanged))));
			// CanExecute is asked with a null device, so the command's own guard decides whether
			// the whole picker is usable, whichever device would be chosen.
			__builder2.AddComponentParameter(11, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!((IRelayCommand<VideoDeviceInfo?>)deviceSettingsViewModel.SelectCameraCommand).CanExecute(default(VideoDeviceInfo?))));
			__builder2.AddAttribute(12, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
			{
				// One option per camera in the view model's list; an empty list yields a select
				// with no options.
				foreach (VideoDeviceInfo videoDeviceInfo in deviceSettingsViewModel.Cameras)
				{
					__builder3.OpenComponent<MudSelectItem<CameraDevice>>(13);
					__builder3.AddComponentParameter(14, "Value", new CameraDevice(videoDeviceInfo, deviceSettingsViewModel));
					__builder3.CloseComponent();
				}
			});
			__builder2.CloseComponent();
			__builder2.AddMarkupContent(15, "\r\n\r\n    ");
			__builder2.OpenComponent<CameraPreview>(16);
			__builder2.AddComponentParameter(17, "ShowCameraPreview", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(ShowCameraPreview));
			__builder2.CloseComponent();
			// Computed once per render for the select label. MicrophoneDevice.ToString makes the
			// same choice for the option text, so the label and the unnamed-device text agree.
			string componentLabel = deviceSettingsViewModel.IsSpeakerSelectionAvailable ? Strings.Microphone : Strings.AudioSource;
			__builder2.OpenComponent<MudSelect<MicrophoneDevice>>(18);
			__builder2.AddComponentParameter(19, "id", (object)BuildId("selectedMicrophone"));
			__builder2.AddComponentParameter(20, "Class", (object)"mt-4");
			__builder2.AddComponentParameter(21, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(componentLabel));
			__builder2.AddComponentParameter(22, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
			__builder2.AddComponentParameter(23, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MicrophoneDevice>(_selectedMicrophone));
			__builder2.AddComponentParameter(24, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MicrophoneDevice>>(EventCallback.Factory.Create<MicrophoneDevice>(this, new Action<MicrophoneDevice>(Microphones_OnValueChanged))));
			__builder2.AddComponentParameter(25, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!((IRelayCommand<AudioDeviceInfo?>)deviceSettingsViewModel.SelectMicrophoneCommand).CanExecute(default(AudioDeviceInfo?))));
			__builder2.AddAttribute(26, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
			{
				foreach (AudioDeviceInfo audioDeviceInfo in deviceSettingsViewModel.Microphones)
				{
					__builder3.OpenComponent<MudSelectItem<MicrophoneDevice>>(27);
					__builder3.AddComponentParameter(28, "Value", new MicrophoneDevice(audioDeviceInfo, deviceSettingsViewModel));
					__builder3.CloseComponent();
				}
			});
			__builder2.CloseComponent();
			// Without speaker selection the speaker picker is not rendered at all, and the
			// microphone picker is labelled as an audio source instead.
			if (deviceSettingsViewModel.IsSpeakerSelectionAvailable)
			{
				__builder2.OpenComponent<MudSelect<SpeakerDevice>>(29);
				__builder2.AddComponentParameter(30, "id", (object)BuildId("selectedSpeaker"));
				__builder2.AddComponentParameter(31, "Class", (object)"mt-4");
				__builder2.AddComponentParameter(32, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Strings.Speaker));
				__builder2.AddComponentParameter(33, "Variant", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Variant>(Variant.Outlined));
				__builder2.AddComponentParameter(34, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SpeakerDevice>(_selectedSpeaker));
				__builder2.AddComponentParameter(35, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<SpeakerDevice>>(EventCallback.Factory.Create<SpeakerDevice>(this, new Action<SpeakerDevice>(Speakers_OnValueChanged))));
				__builder2.AddComponentParameter(36, "Disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!((IRelayCommand<AudioDeviceInfo?>)deviceSettingsViewModel.SelectSpeakerCommand).CanExecute(default(AudioDeviceInfo?))));
				__builder2.AddAttribute(37, "ChildContent", (RenderFragment)delegate(RenderTreeBuilder __builder3)
				{
					foreach (AudioDeviceInfo audioDeviceInfo in deviceSettingsViewModel.Speakers)
					{
						__builder3.OpenComponent<MudSelectItem<SpeakerDevice>>(38);
						__builder3.AddComponentParameter(39, "Value", new SpeakerDevice(audioDeviceInfo, deviceSettingsViewModel));
						__builder3.CloseComponent();
					}
				});
				__builder2.CloseComponent();
			}
		});
		__builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		InitializeTracking("call", new string[] { "settings", "deviceSettings" });
		SetBindingContext(deviceSettingsViewModel);
	}

	/// <summary>
	/// Returning the view model's task lets Blazor render once before it completes and again after,
	/// so the first render can show the device lists as they stood before initialization.
	/// </summary>
	protected override Task OnInitializedAsync()
	{
		return deviceSettingsViewModel.InitializeAsync();
	}

	public void Dispose()
	{
		base.Dispose();
	}

	/// <summary>
	/// Sends the chosen camera's device info, which is null for a wrapper around no device, through
	/// the command's typed Execute.
	/// </summary>
	private void Camera_OnValueChanged(CameraDevice camera)
	{
		((IRelayCommand<VideoDeviceInfo?>)deviceSettingsViewModel.SelectCameraCommand).Execute(camera.VideoDeviceInfo);
	}

	/// <summary>
	/// Declared async void so it fits the Action&lt;MicrophoneDevice&gt; given to the select's
	/// ValueChanged; it awaits the microphone command with the chosen device info.
	/// </summary>
	private async void Microphones_OnValueChanged(MicrophoneDevice microphone)
	{
		await deviceSettingsViewModel.SelectMicrophoneCommand.ExecuteAsync(microphone.AudioDeviceInfo);
	}

	/// <summary>
	/// Same shape as the microphone handler, sending the chosen speaker's device info to the
	/// speaker command.
	/// </summary>
	private async void Speakers_OnValueChanged(SpeakerDevice speaker)
	{
		await deviceSettingsViewModel.SelectSpeakerCommand.ExecuteAsync(speaker.AudioDeviceInfo);
	}

	/// <summary>
	/// Wraps a nullable camera info so MudSelect can compare options by device and show a readable
	/// label; the view model reference is used only by ToString for numbering.
	/// </summary>
	public class CameraDevice
	{
		private readonly IDeviceSettingsViewModel _deviceSettingsViewModel;

		public VideoDeviceInfo? VideoDeviceInfo { get; }

		public CameraDevice(VideoDeviceInfo? videoDeviceInfo, IDeviceSettingsViewModel deviceSettingsViewModel)
		{
			VideoDeviceInfo = videoDeviceInfo;
			_deviceSettingsViewModel = deviceSettingsViewModel;
		}

		/// <summary>
		/// Equal when both hold no device, or when both hold devices that compare equal with ==. A
		/// null or non-CameraDevice argument yields a null other, so wrapper(null).Equals(null) is
		/// true while wrapper(device).Equals(null) is false.
		/// </summary>
		public override bool Equals(object obj)
		{
			VideoDeviceInfo? other = (obj as CameraDevice)?.VideoDeviceInfo;
			VideoDeviceInfo? current = VideoDeviceInfo;
			if (other.HasValue != current.HasValue)
			{
				return false;
			}
			if (!other.HasValue)
			{
				return true;
			}
			return other.GetValueOrDefault() == current.GetValueOrDefault();
		}

		/// <summary>
		/// The hash of an empty Nullable is 0; otherwise it is the device's own hash, which keeps
		/// equal wrappers hashing alike.
		/// </summary>
		public override int GetHashCode()
		{
			return VideoDeviceInfo.GetHashCode();
		}

		/// <summary>
		/// Uses the device name when it is not blank. An unnamed device is numbered by its 1-based
		/// position in Cameras, so the third camera gets 3; a device missing from the list gets 0
		/// because IndexOf returns -1. A wrapper with no device shows the no-cameras text.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrWhiteSpace(VideoDeviceInfo?.Name))
			{
				return VideoDeviceInfo.Value.Name;
			}
			if (VideoDeviceInfo.HasValue)
			{
				List<VideoDeviceInfo> cameras = _deviceSettingsViewModel.Cameras;
				int number = cameras.IndexOf(VideoDeviceInfo.Value) + 1;
				return string.Format(Strings.CameraXPartial, number);
			}
			return Strings.NoCameras;
		}
	}

	/// <summary>
	/// Same wrapper pattern as CameraDevice, for microphone entries.
	/// </summary>
	public class MicrophoneDevice
	{
		private readonly IDeviceSettingsViewModel _deviceSettingsViewModel;

		public AudioDeviceInfo? AudioDeviceInfo { get; }

		public MicrophoneDevice(AudioDeviceInfo? audioDeviceInfo, IDeviceSettingsViewModel deviceSettingsViewModel)
		{
			AudioDeviceInfo = audioDeviceInfo;
			_deviceSettingsViewModel = deviceSettingsViewModel;
		}

		public override bool Equals(object obj)
		{
			AudioDeviceInfo? other = (obj as MicrophoneDevice)?.AudioDeviceInfo;
			AudioDeviceInfo? current = AudioDeviceInfo;
			if (other.HasValue != current.HasValue)
			{
				return false;
			}
			if (!other.HasValue)
			{
				return true;
			}
			return other.GetValueOrDefault() == current.GetValueOrDefault();
		}

		public override int GetHashCode()
		{
			return AudioDeviceInfo.GetHashCode();
		}

		/// <summary>
		/// An unnamed second microphone reads as the label followed by " 2". A wrapper with no
		/// device shows the bare label.
		/// </summary>
		public override string ToString()
		{
			string label = _deviceSettingsViewModel.IsSpeakerSelectionAvailable ? Strings.Microphone : Strings.AudioSource;
			if (!string.IsNullOrWhiteSpace(AudioDeviceInfo?.Name))
			{
				return AudioDeviceInfo.Value.Name;
			}
			if (AudioDeviceInfo.HasValue)
			{
				List<AudioDeviceInfo> microphones = _deviceSettingsViewModel.Microphones;
				int number = microphones.IndexOf(AudioDeviceInfo.Value) + 1;
				return $"{label} {number}";
			}
			return label;
		}
	}

	/// <summary>
	/// Same wrapper pattern, for speaker entries, numbered from the view model's Speakers list.
	/// </summary>
	public class SpeakerDevice
	{
		private readonly IDeviceSettingsViewModel _deviceSettingsViewModel;

		public AudioDeviceInfo? AudioDeviceInfo { get; }

		public SpeakerDevice(AudioDeviceInfo? audioDeviceInfo, IDeviceSettingsViewModel deviceSettingsViewModel)
		{
			AudioDeviceInfo = audioDeviceInfo;
			_deviceSettingsViewModel = deviceSettingsViewModel;
		}

		public override bool Equals(object obj)
		{
			AudioDeviceInfo? other = (obj as SpeakerDevice)?.AudioDeviceInfo;
			AudioDeviceInfo? current = AudioDeviceInfo;
			if (other.HasValue != current.HasValue)
			{
				return false;
			}
			if (!other.HasValue)
			{
				return true;
			}
			return other.GetValueOrDefault() == current.GetValueOrDefault();
		}

		public override int GetHashCode()
		{
			return AudioDeviceInfo.GetHashCode();
		}

		/// <summary>
		/// Falls back to the speaker text plus a 1-based position, for example "Speaker" and 1 for
		/// the first unnamed entry, or to the speaker text alone when there is no device.
		/// </summary>
		public override string ToString()
		{
			if (!string.IsNullOrWhiteSpace(AudioDeviceInfo?.Name))
			{
				return AudioDeviceInfo.Value.Name;
			}
			if (AudioDeviceInfo.HasValue)
			{
				List<AudioDeviceInfo> speakers = _deviceSettingsViewModel.Speakers;
				int number = speakers.IndexOf(AudioDeviceInfo.Value) + 1;
				return $"{Strings.Speaker} {number}";
			}
			return Strings.Speaker;
		}
	}
}
