/*
 * Drives one "start collecting" action for a knowledge item. Reset loads the item type, target
 * collection id, item context and video flag, and picks which context to show first; the view then
 * fills SelectedContacts. Every observable property makes StartCollectingCommand re-check
 * CanStartCollecting, so the command is enabled only when one per-type check passes and no run is
 * in progress. A run loads the collection and requires it to be Open, except for chats. It then
 * starts a call or chat, or attaches a meeting, and raises CollectingStarted so listeners finish
 * the item-specific work with the collection id and any new chat thread id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.Services;
using Humanizer;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Threading;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
/// <summary>
/// Contract the view uses: Reset prepares state, StartCollectingCommand performs the action and
/// CollectingStarted reports its outcome.
/// </summary>
public interface IKnowledgeActionViewModel
{
    IRelayCommand<KnowledgeActionResetParams> ResetCommand { get; }
    IAsyncRelayCommand StartCollectingCommand { get; }
    KnowledgeItemTypeDM KnowledgeItemType { get; set; }
    KnowledgeActionContext CurrentContext { get; set; }
    string? KnowledgeCollectionId { get; set; }
    List<ContactDM> SelectedContacts { get; set; }
    event AsyncEventHandler<KnowledgeActionEventArgs> CollectingStarted;
}

public partial class KnowledgeActionViewModel : ViewModelBase, IKnowledgeActionViewModel
{
    /// <summary>
    /// Awaited at the end of each run that gets past the collection check; a run that returns early
    /// raises nothing.
    /// </summary>
    public event AsyncEventHandler<KnowledgeActionEventArgs>? CollectingStarted;
    /// <summary>
    /// Each field below becomes a toolkit-generated property, and changing any of them raises
    /// CanExecuteChanged on StartCollectingCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private KnowledgeItemTypeDM _knowledgeItemType;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private KnowledgeActionContext _currentContext;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private List<ContactDM> _selectedContacts;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private string _knowledgeCollectionId;

    /// <summary>
    /// Holds the meeting object for Meeting items; only CalendarEventDM, TeamsMeetingDM and
    /// MeetingDM values are acted on.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private object? _itemContext;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private bool _withVideo;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCollectingCommand))]
    private bool _isCallActive = false;

    private readonly IKnowledgeCollectionService _knowledgeCollectionService;
    private readonly ICallService _callService;
    private readonly IChatService _chatService;

    public KnowledgeActionViewModel(IKnowledgeCollectionService knowledgeCollectionService, ICallService callService, IChatService chatService)
    {
        _knowledgeCollectionService = knowledgeCollectionService;
        _callService = callService;
        _chatService = chatService;
        _selectedContacts = new List<ContactDM>();
    }

    /// <summary>
    /// Builds a new list of AcsId values on each call; the call and chat checks use its count to
    /// require at least one contact.
    /// </summary>
    private List<string> SelectedContactAcsIds()
    {
        return SelectedContacts.Select(c => c.AcsId).ToList();
    }
    [RelayCommand]
    public void Reset(KnowledgeActionResetParams resetParams)
    {
        KnowledgeItemType = resetParams.KnowledgeItemType;
        KnowledgeCollectionId = resetParams.KnowledgeCollectionId;
        ItemContext = resetParams.ItemContext;
        // Contacts are cleared rather than carried over from the previous item, so the call and
        // chat checks stay false until new contacts are picked.
        SelectedContacts = new List<ContactDM>();
        WithVideo = resetParams.WithVideo;

        // Image and Meeting items open on the collection context; Call, Chat and Video start on
        // contact selection.
        if (KnowledgeItemType is KnowledgeItemTypeDM.Image or KnowledgeItemTypeDM.Meeting)
        {
            CurrentContext = KnowledgeActionContext.Collection;
        }
        else
        {
            CurrentContext = KnowledgeActionContext.Contacts;
        }
    }

    /// <summary>
    /// Generates StartCollectingCommand as an async command gated by CanStartCollecting.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStartCollecting))]
    public async Task StartCollectingAsync()
    {
        // Use existing collection if there is one.
        var collection = !string.IsNullOrEmpty(KnowledgeCollectionId) 
        ? await _knowledgeCollectionService.GetKnowledgeCollectionAsync(KnowledgeCollectionId) 
        : null;

        // Except for chats, an active collection is required to start collecting
        if (KnowledgeItemType != KnowledgeItemTypeDM.Chat 
        && (collection == null || collection.State != KnowledgeCollectionState.Open))
        {
            // Nothing is started and no event is raised; for example, a Call whose collection is
            // missing or not Open does nothing.
            return;
        }

        // Stays empty for every type except Chat and is passed as-is in the event args.
        string chatThreadId = string.Empty;
        switch (KnowledgeItemType)
        {
            case KnowledgeItemTypeDM.Call:
                // Collection is non-null here because non-chat types already passed the Open
                // check; its id travels as the call's context.
                await _callService.StartCallAsync(
                    SelectedContactAcsIds(), 
                    WithVideo, 
                    new KnowledgeCollectionContext(collection?.Id));
                break;
            case KnowledgeItemTypeDM.Chat:
                // Chat ignores the collection; the returned thread id goes to listeners through
                // the event args.
                chatThreadId = await _chatService.StartChatWithUsersAsync(
                    string.Empty,
                    SelectedContactAcsIds(),
                    true);
                break;
            // Each meeting shape maps differently: calendar events pass their reference id,
            // subject and Teams flag; Teams meetings pass the collection's name as the title and
            // true; other meetings pass their topic and false.
            case KnowledgeItemTypeDM.Meeting:
                if (ItemContext is CalendarEventDM calendarEvent)
                {
                    if (collection?.Id != null)
                    {
                        await _knowledgeCollectionService.AddMeetingToCollection(
                            collection.Id,
                            calendarEvent.ReferenceIdForCollections,
                            calendarEvent.Subject,
                            calendarEvent.IsTeamsEvent);
                    }
                }
                else if (ItemContext is TeamsMeetingDM teamsMeeting)
                {
                    if (collection?.Id != null)
                    {
                        await _knowledgeCollectionService.AddMeetingToCollection(
                            collection.Id,
                            teamsMeeting.Id,
                            collection.Name,
                            true);
                    }
                }
                else if (ItemContext is MeetingDM recurringMeeting)
                {
                    if (collection?.Id != null)
                    {
                        await _knowledgeCollectionService.AddMeetingToCollection(
                            collection.Id,
                            recurringMeeting.Id,
                            recurringMeeting.Topic,
                            false);
                    }
                }
                break;
            // Image and Video make no service call here; listeners do their work through
            // CollectingStarted.
            case KnowledgeItemTypeDM.Image:
                break;
            case KnowledgeItemTypeDM.Video:
                break;
        }

        // Work done in the view (adding item to collection, etc.) relies on listening
        // to this and then proceeding with their own action.
        await (CollectingStarted?.InvokeAsync(this, new KnowledgeActionEventArgs(KnowledgeItemType, collection?.Id ?? string.Empty, chatThreadId)) ?? Task.CompletedTask);
    }

    /// <summary>
    /// At most one of the four checks can be true, since each tests a different item type; Video
    /// matches none, so the command is never enabled for it.
    /// </summary>
    private bool CanStartCollecting()
    {
        // if collecting is already in progress, we don't want to start another one yet.
        if (StartCollectingCommand.IsRunning) return false;

        return CanCollectCall() || CanCollectChat() || CanCollectMeeting() || CanCollectImage();
    }

    // A call needs a collection id, a registered call service, no active or
    // incoming call and at least one selected contact.
    private bool CanCollectCall() => !string.IsNullOrEmpty(KnowledgeCollectionId)
            && KnowledgeItemType == KnowledgeItemTypeDM.Call
            && _callService.RegistrationState == Services.Models.Call.RegistrationState.Registered
            && !_callService.IsCallActive
            && !_callService.IsIncomingActive
            && SelectedContactAcsIds().Count > 0;

    // For chats, a new chat can be started without an existing collection.
    private bool CanCollectChat() => KnowledgeItemType == KnowledgeItemTypeDM.Chat
        && _chatService.State == ChatServiceState.Idle
        && SelectedContactAcsIds().Count > 0;

    /// <summary>
    /// Meeting needs a collection id and a recognized meeting object, but no selected contacts.
    /// </summary>
    private bool CanCollectMeeting() => !string.IsNullOrEmpty(KnowledgeCollectionId)
        && KnowledgeItemType == KnowledgeItemTypeDM.Meeting
        && (ItemContext is CalendarEventDM
        || ItemContext is TeamsMeetingDM
        || ItemContext is MeetingDM);

    /// <summary>
    /// Image only needs the type match and a non-empty collection id.
    /// </summary>
    private bool CanCollectImage() => !string.IsNullOrEmpty(KnowledgeCollectionId)
        && KnowledgeItemType == KnowledgeItemTypeDM.Image;
}
