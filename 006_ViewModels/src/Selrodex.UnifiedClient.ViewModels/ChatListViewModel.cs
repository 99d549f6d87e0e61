using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Notification;
using Selrodex.UnifiedClient.ViewModels.Models;
using Azure.Communication.Chat;

using PushContext = Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;
using Selrodex.UnifiedClient.Utility.Extensions;

namespace Selrodex.UnifiedClient.ViewModels;

public partial class ChatListViewModel : ViewModelBase, IChatListViewModel
{
    // Services
    private readonly IChatService _chatService;

    private readonly ICallService _callService;

    private readonly IIdaChatService _idaChatService;

    private readonly IAppLifecycleService _appLifecycleService;

    private readonly IContactsServiceSingleton _contactsService;

    private ChatThreadDM _idaChatThreadDM;

    /// <summary>
    /// Raised when the view must be handled
    /// </summary>
    public event EventHandler? OnActivatedEvent;

    [ObservableProperty]
    [property: MemberNotNull(nameof(_chatThreadList))]
    private List<ChatThreadDM> _chatThreadList = [];

    // Loading of chat is deferred until this is set
    public string StartChatThreadId { get; set; } = string.Empty;

    [ObservableProperty]
    [property: MemberNotNull(nameof(activeCallMeetingId))]
    private string activeCallMeetingId = string.Empty;

    /// <summary>
    /// NOTE: This is NOT BINDABLE. It must be bound through IChatService directly
    /// </summary>
    public string ChatThreadId { get; set; } = string.Empty;

    /// <summary>
    /// NOTE: This is NOT BINDABLE. It must be bound through IChatService directly
    /// </summary>
    public string MostRecentChatThreadId { get; set; } = string.Empty;

    /// <summary>
    /// This is a local copy of the IdaChatService.ChatThreadId
    /// </summary>
    public string ActiveIdaChatThreadId { get; set; } = string.Empty;

    public bool IsIdaActive => _idaChatService.IsActive;

    [ObservableProperty]
    [property: MemberNotNull(nameof(searchTerm))]
    private string searchTerm = string.Empty;

    /// <summary>
    /// Chat thread View Model
    /// </summary>
    /// <param name="chatService"></param>
    /// <param name="callService"></param>
    public ChatListViewModel(IChatService chatService,
                             ICallService callService,
                             IIdaChatService idaChatService,
                             IAppLifecycleService appLifecycleService,
                             IContactsServiceSingleton contactsService)
    {
        _chatService = chatService;
        _callService = callService;
        _idaChatService = idaChatService;
        _appLifecycleService = appLifecycleService;
        _contactsService = contactsService;

        _idaChatThreadDM = new ChatThreadDM(string.Empty, string.Empty, new List<ChatThreadDM.ChatParticpantDM>(), "", "");

        _chatService.RegisterPropertyChangedCallback(s => s.ChatThreadId,
                                                     HandleChatThreadIdChanged);

        _chatService.RegisterPropertyChangedCallback(s => s.MostRecentChatThreadId,
                                                     HandleMostRecentChatThreadIdChanged);

        _chatService.RegisterPropertyChangedCallback(s => s.ChatThreads, 
                                                     LoadFilteredChatThreads);

        // read-only properties, used for display
        _callService.RegisterPropertyChangedCallback(s => s.ActiveCallInfo,
                                                     HandleActiveCallInfoChanged);

        _idaChatService.RegisterPropertyChangedCallback(s => s.IdaChatThread,
                                                        HandleIdaChatThreadChanged);


        _appLifecycleService.SetOnActivated(OnActivated);
        _chatService.NotificationRaised += HandleChatServiceNotificationRaised;

    }



    /// <summary>
    /// Called by the PlatformApp when the app is goes into the foreground.
    /// </summary>
    private void OnActivated()
    {
        OnActivatedEvent?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand(CanExecute = nameof(CanStartChat))]
    private async Task GotoExistingChatAsync(string threadId)
    {
        if (threadId.StartsWith("ida-"))
        {
            if (!string.IsNullOrEmpty(this.ChatThreadId))
            {
                await _chatService.InactivateCurrentChatAsync();
            }

            StartChatThreadId = threadId;
            ActiveIdaChatThreadId = threadId;
            _idaChatService.IsActive = true;
        }
        else
        {
            ActiveIdaChatThreadId = string.Empty;
            _idaChatService.IsActive = false;

            StartChatThreadId = await _chatService.StartChatWithThreadIdAsync(threadId);
        }
    }

    [RelayCommand]
    private void SearchChats()
    {
        LoadFilteredChatThreads();
    }


    private void HandleChatThreadIdChanged()
    {
        ActiveIdaChatThreadId = string.Empty;
        _idaChatService.IsActive = false;

        ChatThreadId = _chatService.ChatThreadId;
    }

    private void HandleMostRecentChatThreadIdChanged()
    {
        MostRecentChatThreadId = _chatService.MostRecentChatThreadId;

        if (string.IsNullOrEmpty(this.ChatThreadId) && !String.IsNullOrEmpty(MostRecentChatThreadId))
        {
            // we are the active view and we have no active chat, so
            // show the most recent chat thread
            OnActivated();
        }
    }

    private void LoadFilteredChatThreads()
    {
        IEnumerable<Services.Models.Chat.ChatThread> filteredThreads;

        if (!string.IsNullOrEmpty(SearchTerm))
        {
            // Filter chat threads by the SearchTerm
            filteredThreads = _chatService.ChatThreads.Where(ct => ct.Topic.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ||
                                                                   ct.LastMessage.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase) ||
                                                                   ct.Participants.Exists(p => p.User.RawId != _chatService.AcsUserId &&
                                                                                               p.DisplayName.Contains(SearchTerm, StringComparison.OrdinalIgnoreCase)));
        }
        else
        {
            // No search term, so retrieve the anticipated set of chat threads (returned from the backend rest api)
            filteredThreads = _chatService.ChatThreads;
        }

        // Start with a fresh list
        ChatThreadList.Clear();

        // Add the newly filtered list of chat threads in the correct order so that it stays sorted
        foreach (Services.Models.Chat.ChatThread chatThread in filteredThreads)
        {
            var dmChatThread = new ChatThreadDM(chatThread, _chatService.AcsUserId, acsUserId => _contactsService.Instance.FindContactById(acsUserId)?.ProfilePicture);

            int insertionIndex = 0;

            // Find the correct insert location
            for (; insertionIndex < ChatThreadList.Count; insertionIndex++)
            {
                if (ChatThreadList[insertionIndex].LastActivityUtc < dmChatThread.LastActivityUtc)
                {
                    break;
                }
            }

            ChatThreadList.Insert(insertionIndex, dmChatThread);

        }

        // Add the IDA chat thread at index 0
        if (_idaChatThreadDM.IsIdaChat)
        {
            ChatThreadList.Insert(0, _idaChatThreadDM);
        }

        OnPropertyChanged(nameof(ChatThreadList));
    }

    private void HandleActiveCallInfoChanged()
    {
        ActiveCallMeetingId = _callService.ActiveCallInfo.MeetingId;
    }
    
    private void HandleIdaChatThreadChanged()
    {
        if (_idaChatService.IdaChatThread is not null)
        {
            _idaChatThreadDM = new ChatThreadDM(_idaChatService.IdaChatThread);

            if (ChatThreadList.Count > 0 && ChatThreadList[0].IsIdaChat)
            {
                ChatThreadList[0] = _idaChatThreadDM;
            }
            else
            {
                ChatThreadList.Insert(0, _idaChatThreadDM);
            }

            OnPropertyChanged(nameof(ChatThreadList));
        }
    }

    private async void HandleChatServiceNotificationRaised(
        NotificationArgs<ChatNotificationCode, object> args)
    {
        switch (args.Code)
        {
            // In foreground receive calls force us to join the chat thread
            // otherwise we end up in the bizarre spot where we are in a chat thread but the
            // ChatView thinks we aren't
            // This happens when we get a phone call and the user ignores it
            case ChatNotificationCode.ForegroundReceiveCall:
            case ChatNotificationCode.ForegroundSendCall:
                if (args.Payload is PushContext.ChatPushNotificationContext chatContext)
                {
                    await GotoExistingChatCommand.ExecuteAsync(chatContext.ChatThreadId);
                }
                break;
        }
    }

    private bool CanStartChat() => !GotoExistingChatCommand.IsRunning;


    [RelayCommand(CanExecute = nameof(CanDeleteChat))]
    private async Task DeleteChatAsync(string threadid)
    {
        if (threadid.StartsWith("ida-"))
        {
            await _idaChatService.ClearChatMessagesAsync();
        }
        else
        {
            await _chatService.DeleteChatWithThreadIdAsync(threadid);
        }
    }

    private bool CanDeleteChat() => !DeleteChatCommand.IsRunning;
}
