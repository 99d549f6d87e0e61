/*
 * Meeting-join contract with notifications typed by JoinMeetingNotificationCodeDM. The set
 * commands take SetMeetingParameters or SetTeamsMeetingParameters, and the join commands take the
 * matching join parameter type. It also has a group-call join and a parameterless cancel.
 * IsJoinedMeeting, Meeting, the Teams link, the collection id and the calendar topic are read-only
 * state.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Call
{
    public interface IJoinMeetingViewModel : IViewModelBase<JoinMeetingNotificationCodeDM>
    {
        bool IsJoinedMeeting { get; }
        MeetingDM Meeting { get; }
        string TeamsMeetingLink { get; }
        string CollectionId { get; }
        string CalendarEventTopic { get; }

        IAsyncRelayCommand<SetMeetingParameters> SetMeetingCommand { get; }
        IAsyncRelayCommand<SetTeamsMeetingParameters> SetTeamsMeetingCommand { get; }
        IAsyncRelayCommand<JoinMeetingParameters> JoinMeetingCommand { get; }
        IAsyncRelayCommand<JoinTeamsMeetingParameters> JoinTeamsMeetingCommand { get; }
        IAsyncRelayCommand CancelCommand { get; }

        /// <summary>
        /// The two default-state queries are asynchronous and return bool.
        /// </summary>
        Task<bool> GetDefaultMicMutedStateAsync();
        Task<bool> GetDefaultVideoEnabledStateAsync();
        /// <summary>
        /// GetMeetingId and GetDefaultCollectionName are synchronous string helpers that take their
        /// inputs as arguments rather than reading state.
        /// </summary>
        string GetMeetingId(string meetingLink);
        string GetDefaultCollectionName(string meetingTopic, string calendarEventTopic);
        IAsyncRelayCommand<JoinGroupCallParameters> JoinGroupCallCommand { get; }
    }
}
