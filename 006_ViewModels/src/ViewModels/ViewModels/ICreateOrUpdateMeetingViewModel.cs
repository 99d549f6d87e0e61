using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface ICreateOrUpdateMeetingViewModel : IViewModelBase<MeetingNotificationCodeDM>
{
    public MeetingParametersDM MeetingParameters { get; }

    public bool IsScheduledMeeting { get; set; }

    public KnowledgeCollectionDM KnowledgeCollection { get; }

    public Dictionary<string, MeetingParticipantDM> MeetingParticipants { get; }

    public MeetingDM CurrentMeeting { get; }

    /// <summary>
    /// Used to enable/disable a toggle for enabling/disabling whether guest participants are allowed in a meeting.
    /// </summary>
    public bool CanToggleGuests { get; }

    /// <summary>
    /// User must call this function prior to sending a schedule meeting notification to the Onsight Meeting tenant.
    /// </summary>
    /// <param name="selectedDate">Start date of the meeting.</param>
    /// <param name="currentTime">
    /// The current time. This is to help determine whether today's date has been selected. If it has,
    /// the time cannot be set to anything earlier than the current time.
    /// </param>
    public Task InitializeScheduledCreateMeetingAsync(System.DateTime selectedDate, System.DateTime currentTime, string knowledgeCollectionId = null);

    public Task InitializeWithExistingMeetingAsync(MeetingDM existingMeeting);

    public void StartTimeChanged();

    public void EndTimeChanged();

    public void ToggleParticipant(MeetingParticipantDM participant);

    public MeetingParticipantDM CreateEmailOrSmsParticipant(string emailOrPhone);

    public void SetKnowledgeCollection(KnowledgeCollectionDM knowledgeCollection);

    public void SetMeetingParticipants(Dictionary<string, MeetingParticipantDM> meetingParticipants);

    public bool IsChanged { get; }

    #region Commands

    public IAsyncRelayCommand CreateMeetingCommand { get; }

    public IAsyncRelayCommand UpdateMeetingCommand { get; }

    public IAsyncRelayCommand AddParticipantsToMeetingCommand { get; }

    public IRelayCommand ResetCommand { get; }

    #endregion
}
