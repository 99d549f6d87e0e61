/*
 * Recording contract for a call: flags that keep ACS recording, Teams recording and general
 * recording state apart, capability and settings checks, a count of active local recordings, async
 * start, stop, pause and resume commands, and a synchronous status lookup by collection and
 * recording id.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallRecordingViewModel : IViewModelBase<CallNotificationCodeDM>, INotifyPropertyChanged
{
    bool IsAcsRecordingActive { get; }

    bool IsAcsRecordingStarted { get; }

    bool IsCallRecordingAppSettingEnabled { get; }

    bool IsCallRecordingEnabled { get; }

    bool IsCallRecordingSupported { get; }

    bool IsPrivateCall { get; }

    bool IsRecordingStarted { get; }

    bool IsTeamsRecordingStarted { get; }

    bool IsTeamsMeeting { get; }

    /// <summary>
    /// The count is an int, so more than one local recording may be active at once.
    /// </summary>
    int TotalActiveLocalRecordings { get; }

    IAsyncRelayCommand PauseRecordingCommand { get; }

    IAsyncRelayCommand ResumeRecordingCommand { get; }

    IAsyncRelayCommand StartRecordingCommand { get; }

    IAsyncRelayCommand StopRecordingCommand { get; }

    /// <summary>
    /// Checks if the Call Recording is paused or resumed after getting success response from 
    /// server.
    /// </summary>
    CallRecordingStatus GetCallRecordingStatus(
        string collectionId,
        string callRecordingId);
}
