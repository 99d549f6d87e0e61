/*
 * Runs the contact-selector actions: starting a call or chat, and adding contacts or Teams users
 * to the active call. Each command is gated by a CanExecute check that reads call state, busy
 * state and, inside a meeting, ownership. Every completed action is announced through
 * CommandCompletedEvent with a ContactSelectorAction value. Call activity and the Teams ad-hoc
 * setting are mirrored into observable properties through callbacks registered in the constructor.
 * The constructor also reads both values once, so they are correct before any change arrives.
 */
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.AppConfiguration;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Services.Models.Meetings;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;

namespace Selrodex.UnifiedClient.ViewModels;
public partial class ContactsActionViewModel : ViewModelBase, IContactsActionViewModel
{
    private readonly IAppConfigurationService _appConfigurationService;
    private readonly ICallService _callService;
    private readonly IChatService _chatService;
    private readonly IMeetingService _meetingService;
    private readonly IAuthService _authService;

    public ContactsActionViewModel(IAppConfigurationService appConfigurationService, ICallService callService, IChatService chatService, IMeetingService meetingService, IAuthService authService)
    {
        _appConfigurationService = appConfigurationService;
        _callService = callService;
        _chatService = chatService;
        _meetingService = meetingService;
        _authService = authService;
        // The callbacks are registered before the initial reads below, so later setting or
        // call-state changes keep these properties in step.
        _appConfigurationService.RegisterPropertyChangedCallback(nameof(IAppConfigurationService.EffectiveSettings), HandleApplicationSettingsChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsCallActive), () => IsCallActive = _callService.IsCallActive);
        HandleApplicationSettingsChanged();
        IsCallActive = _callService.IsCallActive;
    }

    /// <summary>
    /// A change to IsCallActive re-evaluates AddParticipantCommand and StartCallCommand, because
    /// both of their CanExecute checks read it.
    /// </summary>
    [ObservableProperty()]
    [NotifyCanExecuteChangedFor(nameof(AddParticipantCommand))]
    [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
    private bool _isCallActive;

    [ObservableProperty()]
    private bool _teamsAdHocCallingEnabled;

    private void HandleApplicationSettingsChanged()
    {
        // Missing settings, or a setting without a value, fall back to false.
        TeamsAdHocCallingEnabled = _appConfigurationService.EffectiveSettings?.TeamsAdHocCallingEnabled?.EffectiveValue ?? false;
    }

    [RelayCommand(CanExecute = nameof(CanAddContactParticipant))]
    public async Task AddParticipantAsync(AddContactParticipantParameters parameters)
    {
        // The method returns before the try while IsBusy is set, so the finally that clears IsBusy
        // runs only for calls that go ahead.
        if (IsBusy) return;
        try
        {
            var meeting = _callService.ActiveCallInfo.Meeting;
            // Outside a meeting, success starts as true and the contacts go straight to the call.
            // Inside a meeting, the contacts are first added to the meeting, each with SendInvite
            // false, and the call is extended only if that succeeds. If the meeting add fails,
            // AddParticipantToMeetingFailed is raised and nobody is added to the call.
            bool success = meeting is null;
            if (meeting is not null)
            {
                var meetingParticipantRequests = new MeetingParticipantRequest();
                foreach (var contact in parameters.Contacts)
                {
                    meetingParticipantRequests.Users.Add(new UserParticipantRequest {
                        Id = contact.UserId,
                        Name = contact.Name,
                        Email = contact.Email,
                        SendInvite = false
                    });
                }
                success = await _meetingService.AddParticipantsToMeetingAsync(meeting.Id, meetingParticipantRequests);
                if (!success)
                {
                    CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.AddParticipantToMeetingFailed, string.Empty));
                }
            }
            if (success)
            {
                await AddParticipantIdsAsync(parameters.GetCalleeIds());
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanAddTeamsParticipant))]
    public async Task AddTeamsParticipantAsync(AddParticipantParameters parameters)
    {
        if (IsBusy) return;
        try
        {
            await AddParticipantIdsAsync(parameters.CalleeIds);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task AddParticipantIdsAsync(List<string> calleeIds)
    {
        await _callService.AddParticipantsAsync(calleeIds);
        // The event fires only after the service call completes; an exception skips it and
        // propagates to the caller.
        CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.AddParticipantToCall, string.Empty));
    }

    [RelayCommand(CanExecute = nameof(CanStartCall))]
    public async Task StartCallAsync(StartCallParameters parameters)
    {
        if (IsBusy) return;
        try
        {
            await _callService.StartCallAsync(parameters.CalleeIds, parameters.WithVideo);
            // AudioCall is reported even when WithVideo is true.
            CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.AudioCall, string.Empty));
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand(CanExecute = nameof(CanStartChat))]
    public async Task StartChatAsync(StartChatParameters parameters)
    {
        if (IsBusy) return;

        try
        {
            // The result returned by the chat service is forwarded to subscribers with the NewChat
            // action.
            var result = await _chatService.StartChatWithUsersAsync(parameters.Topic, parameters.ChatParticipantIds, true);
            CommandCompletedEvent?.Invoke(this, new ContactActionEventArgs(ContactSelectorAction.NewChat, result));
        }
        finally
        {
            IsBusy = false;
        }
    }

    public event EventHandler<ContactActionEventArgs> CommandCompletedEvent;

    /// <summary>
    /// The command is enabled only when no requested callee ID is already among the remote
    /// participants' user IDs. For example, remote IDs {a, b} and callees {b, c} intersect on b, so
    /// the command is disabled.
    /// </summary>
    private bool CanAddContactParticipant(AddContactParticipantParameters parameters)
    {
        // If in a call without PSTN participants and not the meeting owner the add contact flows becomes an ad-hoc conference call which is not Desired.
        return parameters.IsValid() && IsCallActive && CanAddToMeeting() && _callService.RemoteParticipantInfos.Select(participant => participant.UserId).Intersect(parameters.GetCalleeIds()).Any() is false && !IsBusy;
    }

    private bool CanAddToMeeting()
    {
        // Outside a meeting, any user may add participants. Inside one, the meeting's OwnerId must
        // equal the signed-in user's ID; a null user fails this check unless OwnerId is also null.
        if(_callService.ActiveCallInfo.Meeting is not null)
        {
            return _callService.ActiveCallInfo.Meeting.OwnerId == _authService.User?.UserId;
        }
        return true;
    }

    private bool CanAddTeamsParticipant(AddParticipantParameters parameters)
    {
        return parameters.IsValid() && IsCallActive && _callService.RemoteParticipantInfos.Select(participant => participant.UserId).Intersect(parameters.CalleeIds).Any() is false && !IsBusy;
    }

    private bool CanStartCall(StartCallParameters scp)
    {
        // Starting a call requires a registered call service, no active or incoming call, and no
        // command in progress.
        return scp.IsValid() && _callService.RegistrationState == Services.Models.Call.RegistrationState.Registered && IsCallActive is false && _callService.IsIncomingActive is false && IsBusy is false;
    }

    private bool CanStartChat(StartChatParameters scp)
    {
        // A chat can start only while the chat service reports NotInChat.
        return scp.IsValid() && _chatService.State == ChatServiceState.NotInChat && IsBusy is false;
    }
}
