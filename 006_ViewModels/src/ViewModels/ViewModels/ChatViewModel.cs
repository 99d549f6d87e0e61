/*
 * Mirrors one chat thread and the call state from two services, and offers commands to send
 * messages, load older history, jump to a date and start a call. Changes in the services reach the
 * view model through registered callbacks. The handlers rebuild the local message and participant
 * lists and then raise change notifications by hand, because the lists are changed in place. The
 * isGettingNextPage flag is shared by both paging commands. It stops two fetches from running at
 * once and holds back ChatMessages notifications while a fetch is under way. Whether a call can
 * start depends on the registration state, the call flags and the participant list, so each of
 * these re-checks StartCallCommand.
 */
using System.ComponentModel;
using AutoMapper;
using Azure.Communication.Chat;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using ICallService = Selrodex.UnifiedClient.Services.ICallService;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class ChatViewModel : ViewModelBase<ChatNotificationCodeDM>, IChatViewModel, INotificationRaiser<ChatNotificationCodeDM, object>
{
    private readonly IChatService _chatService;
    private readonly ICallService _callService;
    /// <summary>
    /// Its Instance is used to look up contacts and profile pictures by a participant's raw id.
    /// </summary>
    private readonly IContactsServiceSingleton _contactsService;
    private readonly IMapper _mapper;

    [ObservableProperty] private string chatApiVersion = string.Empty;
    [ObservableProperty] private string _chatThreadId = string.Empty;
    [ObservableProperty] private string _chatTopic = string.Empty;
    /// <summary>
    /// Kept in ascending numeric SequenceId order by HandleChatMessagesChanged.
    /// </summary>
    [ObservableProperty] private List<ChatMessageDM> _chatMessages = new List<ChatMessageDM>();
    [ObservableProperty] private List<ChatThreadDM.ChatParticpantDM> _chatParticipants = new List<ChatThreadDM.ChatParticpantDM>();
    [ObservableProperty] private string _acsUserId = string.Empty;
    [ObservableProperty] private string _displayName = string.Empty;

    /// <summary>
    /// True whenever the chat service is neither NotInitialized nor Initialized.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SendChatMessageCommand))]
    private bool _chatServiceBusy;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
    private bool _isCallActive;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCallCommand))]
    private RegistrationState registrationState;

    /// <summary>
    /// Set by GetPreviousPage and GoToMessage, and read by HandleChatMessagesChanged to skip its
    /// ChatMessages notification.
    /// </summary>
    private bool isGettingNextPage = false;

    public ChatViewModel(IChatService chatService, ICallService callService, IMapper mapper, IContactsServiceSingleton contactsService)
    {
        _chatService = chatService;
        _callService = callService;
        _contactsService = contactsService;
        _mapper = mapper;

        // Bind Properties
        this.Bind(vm => vm.AcsUserId, _chatService, s => s.AcsUserId);
        this.Bind(vm => vm.ChatApiVersion, _chatService, s => s.ChatApiVersion);
        this.Bind(vm => vm.ChatTopic, _chatService, s => s.ChatThreadTopic, BindingMode.OneWay);
        this.Bind(vm => vm.DisplayName, _chatService, s => s.Name);
        this.Bind(vm => vm.IsCallActive, _callService, s => s.IsCallActive);

        // Register to property changed
        _chatService.RegisterPropertyChangedCallback(s => s.ChatThreadId, HandleChatThreadIdChanged);
        _chatService.RegisterPropertyChangedCallback(s => s.ChatMessages, HandleChatMessagesChanged);
        _chatService.RegisterPropertyChangedCallback(s => s.ParticipantList, HandleChatParticipantsChanged);
        _chatService.RegisterPropertyChangedCallback(s => s.State, HandleChatServiceStateChanged);
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.RegistrationState), HandleRegistrationStateChanged);
        // Incoming calls block CanStartCall, so this flag only needs to re-check the command, not
        // set any view model state.
        _callService.RegisterPropertyChangedCallback(nameof(ICallService.IsIncomingActive), StartCallCommand.NotifyCanExecuteChanged);
    }

    #region Commands
    [RelayCommand]
    private async Task SendChatMessageAsync(string msg)
    {
        await _chatService.SendChatMessageAsync(ChatThreadId, msg);
    }

    [RelayCommand]
    private async Task InactivateChatAsync()
    {
        await _chatService.InactivateCurrentChatAsync();
    }

    [RelayCommand(CanExecute = nameof(CanStartCall))]
    public async Task StartCallAsync(bool withVideo)
    {
        // Get the other chat participants to initiate a call
        var participants = GetChatParticipantIds();

        await _callService.StartCallAsync(participants, withVideo);
    }

    [RelayCommand]
    private async Task GetPreviousPageAsync()
    {
        // A second call made while a fetch is in flight returns at once and does nothing.
        if (!isGettingNextPage)
        {
            isGettingNextPage = true;
            try
            {
                // The service's result is stored as the flag for whether older pages remain.
                MorePages = await _chatService.GetPreviousPageOfChatMessagesForChatAsync(ChatThreadId);
            }
            finally
            {
                // This reset sits in finally so that a failed fetch does not leave paging blocked
                // for good.
                isGettingNextPage = false;
            }
        }
    }

    [RelayCommand]
    private async Task GoToMessageAsync(DateTimeOffset date)
    {
        if (!isGettingNextPage)
        {
            isGettingNextPage = true;
            try
            {
                MorePages = await _chatService.GetChatMessagesForChatAsync(ChatThreadId, date);
                // Raised only after the messages for that date have been requested.
                NotificationHelper.RaiseInfo(ChatNotificationCodeDM.GoToMessageDate, date);
            }
            finally
            {
                isGettingNextPage = false;
            }
        }
    }
    #endregion
    #region Properties
    public string DraftChatMessage
    {
        // Drafts are stored per thread, keyed by the current ChatThreadId.
        get { return _chatService?.GetDraftChatMessage(ChatThreadId); }
        set { _chatService.SaveDraftChatMessage(ChatThreadId, value); }
    }
    public bool MorePages { get; private set; }
    #endregion

    #region Methods

    private List<string> GetChatParticipantIds()
    {
       // Compares against the service's own AcsUserId, so an empty result means the local user is
       // alone in the thread.
       return ChatParticipants.Where(x => x.AcsUserId != _chatService.AcsUserId).Select(c => c.AcsUserId).ToList();
    }

    // This function grabs contacts by the RAWID of the user.
    public List<ContactDM> GetChatParticipantContacts()
    {
        List<string> participantIds = GetChatParticipantIds();

        List<ContactDM> persons = new List<ContactDM>();

        foreach (var id in participantIds)
        {
            // Ids with no matching contact are skipped, so the returned list can be shorter than
            // the participant list.
            var result = _contactsService.Instance.FindContactById(id);

            if (result != null)
            {
                persons.Add(_mapper.Map<ContactDM>(result));
            }
        }

        return persons;
    }

    private void HandleChatThreadIdChanged()
    {
        // Acts only on a real change, and clears the old thread's messages so that they never mix
        // with the new thread's.
        if (ChatThreadId != _chatService.ChatThreadId)
        {
            ChatThreadId = _chatService.ChatThreadId;
            ChatMessages.Clear();
            OnPropertyChanged(nameof(ChatMessages));
        }
    }

    private void HandleChatMessagesChanged()
    {
        // Add new messages from last updated list
        foreach (var message in _chatService.ChatMessages)
        {
            // A message whose SequenceId is already present is skipped, so service lists that
            // overlap add no duplicates.
            if (!ChatMessages.Any(cm => cm.SequenceId == message.SequenceId))
            {
                var newCmdm = new ChatMessageDM(message);
                newCmdm.ProfilePicture = _contactsService.Instance.FindContactById(newCmdm.SenderId)?.ProfilePicture;
                // Falls back to the message's own display name when no participant matches the
                // sender.
                newCmdm.SenderDisplayName = _chatService.ParticipantList.FirstOrDefault(p => p.User.RawId == newCmdm.SenderId)?.DisplayName ?? newCmdm.SenderDisplayName;
               
                // Insert sorted messages
                int index = 0;
                // Finds the first existing message with a larger sequence number. For example,
                // existing 3, 5, 9 and new 7 stop at index 2, giving 3, 5, 7, 9; an equal value
                // goes after. int.Parse throws on a sequence id that is not numeric.
                foreach (var cm in ChatMessages)
                {
                    if (int.Parse(cm.SequenceId) > int.Parse(message.SequenceId))
                    {
                        break;
                    }
                    index++;
                }

                ChatMessages.Insert(index, newCmdm);
            }
        }

        // False when the current thread is not found among the service's threads.
        MorePages = _chatService.ChatThreads?.Find(x => x.ChatThreadId == ChatThreadId)?.MorePages ?? false;

        if (!isGettingNextPage)
        {
            // Notifies only when no paging fetch is running.
            OnPropertyChanged(nameof(ChatMessages));
        }
    }

    private void HandleChatServiceStateChanged()
    {
        ChatServiceBusy = _chatService.State != ChatServiceState.NotInitialized && _chatService.State != ChatServiceState.Initialized;
    }

    private void HandleChatParticipantsChanged()
    {
        // Add new participants from the asynchronously updated service list
        ChatParticipants.Clear();

        foreach (var p in _chatService.ParticipantList)
        {
            ChatThreadDM.ChatParticpantDM cp = new ChatThreadDM.ChatParticpantDM(p.User.RawId, p.DisplayName);
            cp.ProfilePicture = _contactsService.Instance.FindContactById(p.User.RawId)?.ProfilePicture;
            ChatParticipants.Add(cp);
        }


        // Update sender display names
        foreach (var chatMessage in ChatMessages)
        {
            var participant = ChatParticipants.FirstOrDefault(p => p.AcsUserId == chatMessage.SenderId);
            // Overwrites the name only when a participant with a non-null name matches.
            if (participant?.Name != null) chatMessage.SenderDisplayName = participant.Name;
        }

        // The participant count feeds CanStartCall.
        StartCallCommand.NotifyCanExecuteChanged();
    }

    private void HandleRegistrationStateChanged()
    {
        // Converts the service's registration state into the view model's RegistrationState type.
        RegistrationState = _mapper.Map<RegistrationState>(_callService.RegistrationState);
    }

    private bool CanStartCall(bool withVideo)
    {
        // All four conditions must hold: registered, no active call, no incoming call, and at
        // least one other participant.
        return RegistrationState == RegistrationState.Registered && !_callService.IsCallActive && !_callService.IsIncomingActive && GetChatParticipantIds().Count > 0;
    }

    #endregion
}
