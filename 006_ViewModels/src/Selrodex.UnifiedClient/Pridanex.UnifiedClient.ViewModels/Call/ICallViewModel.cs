using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.ComponentModel;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call;

public interface ICallViewModel : IViewModelBase<CallNotificationCodeDM>, INotifyPropertyChanged
{
    string CallId { get; }

    string CallTitle { get; }

    /// <summary>
    /// The unique Meeting that this call is occurring in
    /// </summary>
    string MeetingId { get; }

    /// <summary>
    /// Tracks if the call has been launched, and then
    /// if it is presently connecting and connected
    /// </summary>
    CallState CallState { get; }

    /// <summary>
    /// The current user's displayed name
    /// </summary>
    string DisplayName { get; }

    bool IsActive { get; }

    bool IsLocalVideoStarted { get; }

    bool IsMuted { get; }

    bool IsScreenShareSupported { get; }

    /// <summary>
    /// Is the user currently sharing their screen
    /// </summary>
    bool IsScreenSharingOn { get; }

    /// <summary>
    /// Ida AI services are present. We do not check call state, just a
    /// call feature flag and if the org allows it.
    /// </summary>
    bool IsIdaAvailable { get; }

    bool IsClosedCaptionsEnabled { get; }

    bool IsClosedCaptionsOn { get; }

    /// <summary>
    /// Keep track of whether we should show closed captions in the UI. We use this flag to toggle the visibility of the closed captions messages.
    /// </summary>
    bool ShowClosedCaptions { get; set; }

    /// <summary>
    /// The unique chat thread Id for this call, used for navigating to the call's chat
    /// </summary>
    string GotoCallChatThreadId { get; }

    /// <summary>
    /// If the KnowledgeBase is present with the Meeting, this is the Library/CollectionId
    /// </summary>
    string KnowledgeCollectionId { get; }

    /// <summary>
    /// The number of messages received in the Call Chat while not part of the call chat
    /// </summary>
    int NewChatMessageCount { get; }

    /// <summary>
    /// The total number of participants in the call.
    /// </summary>
    int TotalParticipantCount { get; }

    /// <summary>
    /// Contains all the Meeting information and will be ready for display by the time the call is connected.
    /// </summary>
    MeetingDM Meeting
    {
        get;
    }

    /// <summary>
    /// Is this the only thing the user is watching, or could there be other
    /// things being watched - it is multitasking as a foreground experience.
    /// </summary>
    bool IsContentFocused { get; set; }

    #region Commands

    IAsyncRelayCommand HangupCallCommand { get; }

    IAsyncRelayCommand ToggleLocalScreenShareCommand { get; }

    IAsyncRelayCommand ToggleLocalVideoCommand { get; }

    IAsyncRelayCommand ToggleMuteCommand { get; }

    /// <summary>
    /// Loads the MessagesViewModel and navigates to the CallChatPage
    /// </summary>
    IAsyncRelayCommand GotoCallChatCommand { get; }

    #endregion

    Task<string> GetCurrentCallChatThreadIdAsync();
}
