using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    /// <summary>
    /// The view model for the CallView participants panel. This panel provides the user the ability
    /// to spotlight remote participant video streams.
    /// </summary>
    public interface IParticipantsViewModel : IViewModelBase<ParticipantsCodeDM>
    {
        // The current state of the active call. Use this to determine the display
        // text shown in the panel.
        CallState CallState { get; }

        // Returns true if the call is a meeting; false otherwise
        bool IsMeeting { get; }

        // Returns true if the call is a Teams meeting; false otherwise
        bool IsTeamsMeeting { get; }

        bool IsCallInCollection { get; }
        bool IsVideoClipsAppSettingEnabled { get; }
        bool IsFlashlightAppSettingEnabled { get; }

        // The stream that all other participant streams are snapping shot from
        ParticipantStreamInfo? FullscreenParticipantStreamInfo { get; set; }

        // Returns true if a snap shot is currently being taken; false otherwise.
        bool TakingSnapShot { get; }

        bool TakeSnapshotForRemoteUser { get; }

        // Returns true if the front/back camera can be toggled
        bool CanToggleFrontBackCamera { get; }

        // Returns true if the front camera is the selection; false otherwise
        bool IsFrontCameraSelected { get; }

        bool RemoteSnapshotPromptingForLocation { get; }

        // Information about the local participant streams
        ParticipantStreamInfo? LocalParticipantStream { get; }

        // Returns a boolean value indicating whether to show spotlight button on the user call buttons
        bool IsSpotlightImageInCallRecordingFeatureSet { get; }
        /// <summary>
        /// An instance of an <see cref="IAnnotationsViewModel"/> used to manage and rendering annotations on the spotlighted image.
        /// </summary>
        IAnnotationsViewModel AnnotationsViewModel { get; }
        // Contains collection of remote participants and the local participant. Each
        // property contains zero or more ParticipantStreamInfo items
        List<ParticipantStreamInfo> ParticipantStreamInfos { get; }
        ParticipantStreamInfo? PinnedStream { get; }
        List<ParticipantStreamInfo> RemoteParticipantStreams { get; }
        ParticipantStreamInfo? ScreenShareStream { get; }
        List<ParticipantStreamInfo> SpotlightedStreams { get; }

        // Spotlights a remote participant.
        // The remote participant video stream represented in the ParticipantStreamInfo
        // will appear in all local participant video streams.
        IRelayCommand<RemoteSpotlightParameters> StartPinCommand { get; }

        // Stops spotlighting the passed in remote participant.
        IRelayCommand StopPinCommand { get; }

        bool GetSupportsRemoteCaptureForUser(string userId);
        bool GetUseRemoteCaptureForUser(string userId);
        void SetUseRemoteCaptureForUser(string userId, bool useRemoteCapture);

        // Takes snap shot of the video stream foreach of all local streams. This will result in the remote participant
        // video stream being spotlighted on the UI of all local participants.
        Task TakeSnapShotAsync(ParticipantStreamInfo participantStreamInfo, AnnotationSetDM? annotationSet, int thickness, IAnnotationRenderer? renderer);

        Task TakeSnapShotFromImageAsync(ParticipantStreamInfo participantStreamInfo, IJSObjectReference image, AnnotationSetDM? annotationSet, int thickness, IAnnotationRenderer? renderer);

        Task RequestRemoteVideoStreamInitializationAsync(RemoteVideoStreamInitializationRequest request);

        Task SetScalingModeAsync(ParticipantStreamInfo participantStreamInfo, ScalingMode newScalingMode);

        Task ToggleFrontBackCameraAsync();
    }
}
