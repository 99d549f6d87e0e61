using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    /// <summary>
    /// ViewModel that provides a list of the participants involved in a call.
    /// </summary>
    public interface IParticipantsListViewModel : IViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// General information about the parties participating in the call
        /// </summary>
        List<ParticipantInfo> ParticipantList { get; }

        /// <summary>
        /// Is call or meeting
        /// </summary>
        bool IsMeeting { get; }
        /// <summary>
        /// Meeting URL to be shared
        /// </summary>
        string MeetingUrl { get; }
        /// <summary>
        /// Meeting information
        /// </summary>
        MeetingDM? Meeting { get; }

        /// <summary>
        /// Meeting id to create the meeting URL to be shared
        /// </summary>
        string MeetingId { get; }

        bool CanShareMeetingInvite { get; }

        /// <summary>
        /// Starts/stops spotlighting a remote participant
        /// </summary>
        IAsyncRelayCommand<string> ToggleSpotlightCommand { get; }

        /// <summary>
        /// Turns on the local participants camera
        /// </summary>
        IAsyncRelayCommand EnableCameraCommand { get; }

        /// <summary>
        /// Turns off the local participants camera
        /// </summary>
        IAsyncRelayCommand DisableCameraCommand { get; }

        /// <summary>
        /// Turns on a remote participants camera
        /// </summary>
        /// <param name="participantId">Id of the remote participant</param>
        IAsyncRelayCommand<string> EnableRemoteParticipantCameraCommand { get; }

        /// <summary>
        /// Turns off a remote participants camera
        /// </summary>
        /// <param name="participantId">Id of the remote participant</param>
        IAsyncRelayCommand<string> DisableRemoteParticipantCameraCommand { get; }
    }
}
