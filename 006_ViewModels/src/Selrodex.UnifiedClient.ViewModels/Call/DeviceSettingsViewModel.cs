/*
 * Exposes the cameras, microphones and speakers of a device manager service to the UI, along with
 * the current selection for each, and maps service device records to view-model device types
 * through AutoMapper. Microphone and speaker state arrives through property-changed callbacks
 * registered in the constructor. Camera state is read on demand in InitializeAsync and read again
 * when the service raises camera notifications. InitializeAsync should run after construction to
 * fill the camera list and to copy the audio state that already exists. The three select commands
 * map the chosen device back to the service type and pass it to the service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Services.Call;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using ServiceAudioDeviceInfo = Selrodex.UnifiedClient.Services.Models.Call.AudioDeviceInfo;
using ServiceVideoDeviceInfo = Selrodex.UnifiedClient.Services.Models.Call.VideoDeviceInfo;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public partial class DeviceSettingsViewModel : ObservableObject, IDeviceSettingsViewModel
    {
        /// <summary>
        /// Each list property is replaced with a new list rather than changed in place, so the
        /// generated setter raises a change notification the view can observe.
        /// </summary>
        [ObservableProperty]
        private List<VideoDeviceInfo> cameras = new List<VideoDeviceInfo>();

        /// <summary>
        /// Kept in step by the one-way binding set up in the constructor; CanSelectSpeaker also
        /// reads it.
        /// </summary>
        [ObservableProperty]
        private bool isSpeakerSelectionAvailable = false;

        [ObservableProperty]
        private List<AudioDeviceInfo> microphones = new List<AudioDeviceInfo>();

        [ObservableProperty]
        private VideoDeviceInfo? selectedCamera;

        [ObservableProperty]
        private AudioDeviceInfo? selectedMicrophone;

        [ObservableProperty]
        private AudioDeviceInfo? selectedSpeaker;

        [ObservableProperty]
        private List<AudioDeviceInfo> speakers = new List<AudioDeviceInfo>();

        private readonly IDeviceManagerService _deviceManagerService;
        private readonly IMapper _mapper;

        public DeviceSettingsViewModel(IDeviceManagerService deviceManagerService, IMapper mapper)
        {
            _deviceManagerService = deviceManagerService;
            _mapper = mapper;

            // Callbacks are keyed by the service property name; each handler reads the whole
            // current value back from the service rather than using event data.
            _deviceManagerService.RegisterPropertyChangedCallback(nameof(IDeviceManagerService.Microphones), HandleMicrophonesChanged);
            _deviceManagerService.RegisterPropertyChangedCallback(nameof(IDeviceManagerService.Speakers), HandleSpeakersChanged);
            _deviceManagerService.RegisterPropertyChangedCallback(nameof(IDeviceManagerService.SelectedMicrophone), HandleSelectedMicrophoneChanged);
            _deviceManagerService.RegisterPropertyChangedCallback(nameof(IDeviceManagerService.SelectedSpeaker), HandleSelectedSpeakerChanged);

            // Camera changes come through this notification event instead of property callbacks.
            _deviceManagerService.NotificationRaised += HandleDeviceManagerNotifications;

            // One-way, so the service value flows into this view model and local changes are not
            // written back.
            this.Bind(vm => vm.IsSpeakerSelectionAvailable, _deviceManagerService, s => s.IsSpeakerSelectionAvailable, BindingMode.OneWay);
        }

        public async Task InitializeAsync()
        {
            var cameras = await _deviceManagerService.GetCamerasAsync(false);

            Cameras = cameras.Select(cam => _mapper.Map<VideoDeviceInfo>(cam)).ToList();

            var selectedCamera = await _deviceManagerService.GetSelectedCameraAsync();

            // A null result stays null, meaning no camera is shown as selected; mapping runs only
            // for a non-null result.
            SelectedCamera = selectedCamera != null ? _mapper.Map<VideoDeviceInfo>(selectedCamera) : null;

            // The handlers are called directly so the current audio state is copied now, without
            // waiting for a service change.
            HandleMicrophonesChanged();
            HandleSpeakersChanged();
            HandleSelectedMicrophoneChanged();
            HandleSelectedSpeakerChanged();
        }

        [RelayCommand(CanExecute = nameof(CanSelectCamera))]
        public async Task SelectCameraAsync(VideoDeviceInfo? camera)
        {
            // camera is a nullable value, so Value is read only after the null check; an empty or
            // whitespace Id counts as no selection and nothing is sent.
            if (camera != null && string.IsNullOrWhiteSpace(camera.Value.Id) == false)
            {
                await _deviceManagerService.SelectCameraAsync(_mapper.Map<ServiceVideoDeviceInfo>(camera));
            }
        }

        [RelayCommand(CanExecute = nameof(CanSelectMicrophone))]
        public async Task SelectMicrophoneAsync(AudioDeviceInfo? microphone)
        {
            // Unlike the camera command, there is no Id check here; any non-null microphone is
            // passed on.
            if (microphone != null)
            {
                await _deviceManagerService.SelectMicrophoneAsync(_mapper.Map<ServiceAudioDeviceInfo>(microphone));
            }
        }

        [RelayCommand(CanExecute = nameof(CanSelectSpeaker))]
        public async Task SelectSpeakerAsync(AudioDeviceInfo? speaker)
        {
            if (speaker != null)
            {
                await _deviceManagerService.SelectSpeakerAsync(_mapper.Map<ServiceAudioDeviceInfo>(speaker));
            }
        }

        /// <summary>
        /// Only two codes are handled; any other notification code is ignored.
        /// </summary>
        private async void HandleDeviceManagerNotifications(NotificationArgs<DeviceManagerNotificationCode, object> notification)
        {
            if (notification.Code == DeviceManagerNotificationCode.CurrentCamerasChanged)
            {
                var cameras = await _deviceManagerService.GetCamerasAsync(false);
                Cameras = cameras.Select(cam => _mapper.Map<VideoDeviceInfo>(cam)).ToList();
            }
            else if (notification.Code == DeviceManagerNotificationCode.CameraSelected)
            {
                var selectedCamera = await _deviceManagerService.GetSelectedCameraAsync();
                SelectedCamera = selectedCamera != null ? _mapper.Map<VideoDeviceInfo>(selectedCamera) : null;
            }
        }

        private void HandleMicrophonesChanged()
        {
            // Rebuilt in full on each change: three service microphones produce a new list of
            // three mapped entries.
            Microphones = _deviceManagerService.Microphones.Select(x => _mapper.Map<AudioDeviceInfo>(x)).ToList();
        }

        private void HandleSpeakersChanged()
        {
            Speakers = _deviceManagerService.Speakers.Select(x => _mapper.Map<AudioDeviceInfo>(x)).ToList();
        }

        private void HandleSelectedMicrophoneChanged()
        {
            SelectedMicrophone = _mapper.Map<AudioDeviceInfo>(_deviceManagerService.SelectedMicrophone);
        }

        private void HandleSelectedSpeakerChanged()
        {
            SelectedSpeaker = _mapper.Map<AudioDeviceInfo>(_deviceManagerService.SelectedSpeaker);
        }

        private bool CanSelectMicrophone()
        {
            return Microphones.Any();
        }

        private bool CanSelectSpeaker()
        {
            // Both conditions must hold: if availability is false, the command stays disabled even
            // when two speakers are listed.
            return IsSpeakerSelectionAvailable && Speakers.Any();
        }

        private bool CanSelectCamera()
        {
            // An empty camera list disables the select command.
            return Cameras.Any();
        }
    }
}
