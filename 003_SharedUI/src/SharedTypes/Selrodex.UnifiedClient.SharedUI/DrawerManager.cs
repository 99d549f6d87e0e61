/*
 * Keeps an open or closed flag for each UI drawer and tells subscribers when it changes. Every
 * Open, Close or Toggle method writes its flag first and then raises that drawer's event, so a
 * handler that reads the property sees the new state. No method checks the old value, so opening a
 * drawer that is already open raises the event again. The chat list and knowledge action drawers
 * use awaited async handlers, while the others fire synchronously. CloseOpenDrawersAsync sweeps
 * the flags and closes whatever is open, and a separate enum tracks a single persistent drawer
 * slot.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.VisualStudio.Threading;

namespace Selrodex.UnifiedClient.SharedUI;

/// <summary>
/// Payload for both suggestion drawers. In DrawerManager, only the Close methods pass a
/// SuggestedResponse, so it is null on every open and toggle.
/// </summary>
public class IdaSuggestionsDrawerEventArgs : DrawerEventArgs
{
    public IdaSuggestedResponseDM? SuggestedResponse { get; set; }

    public IdaSuggestionsDrawerEventArgs(bool isOpen, IdaSuggestedResponseDM? suggestedResponse = null) : base (isOpen)
    {
        SuggestedResponse = suggestedResponse;
    }
}

/// <summary>
/// Carries the start or stop value raised by FireIdaStartStopButtonToggled. DrawerManager keeps no
/// flag for it, so the value exists only in this event.
/// </summary>
public class IdaStartStopEventArgs : EventArgs
{
    public readonly bool Start;

    public IdaStartStopEventArgs(bool start)
    {
        Start = start;
    }
}

/// <summary>
/// Payload for the meeting schedule and KC selector drawers. Only OpenMeetingScheduleDrawer fills
/// Meeting, CurrentTime and KnowledgeCollectionId, and every other raise passes null for all three.
/// </summary>
public class MeetingEventArgs : DrawerEventArgs
{
    public DateTime? CurrentTime { get; set; }
    public MeetingDM? Meeting { get; set; }
    public string? KnowledgeCollectionId { get; set; }
    public MeetingEventArgs(bool isOpen, MeetingDM? meeting, DateTime? currentTime, string? knowledgeCollectionId = null) : base (isOpen)
    {
        Meeting = meeting;
        CurrentTime = currentTime;
        KnowledgeCollectionId = knowledgeCollectionId;
    }
}

public class MeetingParticipantSelectorEventArgs : DrawerEventArgs
{
    public bool UpdateMeetingOnConfirm { get; set; }
    /// <summary>
    /// UpdateMeetingOnConfirm carries the caller's value when the drawer opens and is always false
    /// when it closes.
    /// </summary>
    public MeetingParticipantSelectorEventArgs(bool isOpen, bool updateMeetingOnConfirm) : base (isOpen)
    {
        UpdateMeetingOnConfirm = updateMeetingOnConfirm;
    }
}

/// <summary>
/// Registered as a singleton in ServiceCollectionExtensions, so all consumers share one set of
/// flags. The setters are private, so the flags change only through the methods below.
/// </summary>
public class DrawerManager : IDrawerManager
{
    /// <summary>
    /// Used only at the end of CloseOpenDrawersAsync, which hands the closing of knowledge
    /// collection drawers to it.
    /// </summary>
    private readonly IKnowledgeCollectionDrawerManager _knowledgeCollectionDrawerManager;
    public bool ChatDrawerOpen { get; private set; } = false;
    public bool ChatListDrawerOpen { get; private set; } = false;
    public bool ContactsDrawerOpen { get; private set; } = false;
    public bool AddContactsToChatDrawerOpen { get; private set; } = false;
    public bool KnowledgeActionDrawerOpen { get; private set; } = false;
    public bool KCPreviewDrawerOpen { get; private set; } = false;
    public bool ParticipantsListDrawerOpen { get; private set; } = false;
    public bool CallMediaDrawerOpen { get; private set; } = false;
    /// <summary>
    /// Unlike the bool flags, this is a single slot. Opening any persistent content replaces
    /// whatever was there, and None means the slot is closed.
    /// </summary>
    public PersistentDrawerContent PersistentDrawerContent { get; private set; } = PersistentDrawerContent.None;
    public bool IdaChatSuggestionsDrawerOpen { get; private set; } = false;
    public bool IdaCaptionSuggestionsDrawerOpen { get; private set; } = false;
    public bool CameraOptionsDrawerOpen { get; private set; } = false;
    public bool MeetingActionDrawerOpen { get; private set; } = false;
    public bool MeetingScheduleDrawerOpen { get; private set; } = false;
    public bool MeetingKCSelectorOpen { get; private set; } = false;
    public bool MeetingParticipantSelectorOpen { get; private set; } = false;
    public bool MeetingJoinDrawerOpen { get; private set; } = false;

    public event EventHandler<ChatDrawerEventArgs>? OnChatDrawerOpenChanged;
    /// <summary>
    /// The async events are raised through InvokeAsync from Microsoft.VisualStudio.Threading and
    /// awaited, so the caller's Task completes only after the handlers' tasks finish.
    /// </summary>
    public event AsyncEventHandler<DrawerEventArgs>? OnChatListDrawerOpenChanged;
    public event EventHandler<ContactsDrawerEventArgs>? OnContactsDrawerOpenChanged;
    public event EventHandler<DrawerEventArgs>? OnAddContactsToChatDrawerOpenChanged;
    public event AsyncEventHandler<KnowledgeActionDrawerEventArgs>? OnKnowledgeActionDrawerOpenChangedAsync;
    public event EventHandler<KCPreviewDrawerEventArgs>? OnKCPreviewDrawerOpenChanged;
    public event EventHandler<PersistentDrawerEventArgs>? OnPersistentDrawerOpenChanged;
    /// <summary>
    /// Raised only by OnKnowledgeActionContextChanged. It is separate from the open or close event,
    /// and raising it never changes KnowledgeActionDrawerOpen.
    /// </summary>
    public event EventHandler<KnowledgeActionDrawerEventArgs>? OnKnowledgeActionContextChangedCallback;
    public event EventHandler<IdaSuggestionsDrawerEventArgs>? OnIdaChatSuggestionsDrawerOpenChanged;
    public event EventHandler<IdaSuggestionsDrawerEventArgs>? OnIdaCaptionSuggestionsDrawerOpenChanged;
    public event EventHandler<DrawerEventArgs>? OnParticipantsListDrawerOpenChanged;
    public event EventHandler<DrawerEventArgs>? OnCallMediaDrawerOpenChanged;
    public event EventHandler<IdaStartStopEventArgs>? OnIdaStartStopButtonToggled;
    public event EventHandler<DrawerEventArgs>? OnCameraOptionsDrawerOpenChanged;
    public event EventHandler<MeetingEventArgs>? OnMeetingScheduleDrawerOpenChanged;
    public event EventHandler<MeetingEventArgs>? OnMeetingKCSelectorDrawerOpenChanged;
    public event EventHandler<MeetingParticipantSelectorEventArgs>? OnMeetingParticipantSelectorDrawerOpenChanged;
    public event EventHandler<DrawerEventArgs>? OnMeetingJoinDrawerOpenChanged;

    public DrawerManager(IKnowledgeCollectionDrawerManager knowledgeCollectionDrawerManager)
    {
        _knowledgeCollectionDrawerManager = knowledgeCollectionDrawerManager;
    }

    /// <summary>
    /// Flips the flag and reports the new value. For example, false becomes true and handlers
    /// receive DrawerEventArgs(true). With no subscriber, the flag still flips and the Task
    /// completes at once.
    /// </summary>
    public async Task ToggleChatListDrawerAsync()
    {
        ChatListDrawerOpen = !ChatListDrawerOpen;
        if (OnChatListDrawerOpenChanged is not null)
            await OnChatListDrawerOpenChanged.InvokeAsync(this, new DrawerEventArgs(ChatListDrawerOpen));
    }

    public async Task OpenChatListDrawerAsync()
    {
        ChatListDrawerOpen = true;
        if (OnChatListDrawerOpenChanged is not null)
            await OnChatListDrawerOpenChanged.InvokeAsync(this, new DrawerEventArgs(true));
    }
    public async Task CloseChatListDrawerAsync()
    {
        ChatListDrawerOpen = false;
        if (OnChatListDrawerOpenChanged is not null)
            await OnChatListDrawerOpenChanged.InvokeAsync(this, new DrawerEventArgs(false));
    }

    /// <summary>
    /// The thread id is forwarded even when this toggle closes the drawer.
    /// </summary>
    public void ToggleChatDrawer(string chatThreadId)
    {
        ChatDrawerOpen = !ChatDrawerOpen;
        OnChatDrawerOpenChanged?.Invoke(this, new ChatDrawerEventArgs(ChatDrawerOpen, chatThreadId));
    }
    public void OpenChatDrawer(string chatThreadId)
    {
        ChatDrawerOpen = true;
        OnChatDrawerOpenChanged?.Invoke(this, new ChatDrawerEventArgs(true, chatThreadId));
    }
    /// <summary>
    /// Closing sends string.Empty as the thread id, so this event does not tell handlers which
    /// thread was shown.
    /// </summary>
    public void CloseChatDrawer()
    {
        ChatDrawerOpen = false;
        OnChatDrawerOpenChanged?.Invoke(this, new ChatDrawerEventArgs(false, string.Empty));
    }
    /// <summary>
    /// CloseOpenDrawersAsync never checks this flag, so this drawer closes only through
    /// CloseParticipantsListDrawer.
    /// </summary>
    public void OpenParticipantsListDrawer()
    {
        ParticipantsListDrawerOpen = true;
        OnParticipantsListDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(true));
    }
    public void CloseParticipantsListDrawer()
    {
        ParticipantsListDrawerOpen = false;
        OnParticipantsListDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(false));
    }
    public void OpenCallMediaDrawer()
    {
        CallMediaDrawerOpen = true;
        OnCallMediaDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(true));
    }
    public void CloseCallMediaDrawer()
    {
        CallMediaDrawerOpen = false;
        OnCallMediaDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(false));
    }

    /// <summary>
    /// Toggling always sends false for both display options. Use OpenContactsDrawer to open the
    /// drawer with other options.
    /// </summary>
    public void ToggleContactsDrawer()
    {
        ContactsDrawerOpen = !ContactsDrawerOpen;
        OnContactsDrawerOpenChanged?.Invoke(this, new ContactsDrawerEventArgs(ContactsDrawerOpen, false, false));
    }

    /// <summary>
    /// Both options are only forwarded in the event args, and DrawerManager stores neither of them.
    /// </summary>
    public void OpenContactsDrawer(bool displayDrawerAtTop = false, bool forAddingCallParticipant = false)
    {
        ContactsDrawerOpen = true;
        OnContactsDrawerOpenChanged?.Invoke(this, new ContactsDrawerEventArgs(true, displayDrawerAtTop, forAddingCallParticipant));
    }

    /// <summary>
    /// Sends the cleared flag, which is false, with both options false.
    /// </summary>
    public void CloseContactsDrawer()
    {
        ContactsDrawerOpen = false;
        OnContactsDrawerOpenChanged?.Invoke(this, new ContactsDrawerEventArgs(ContactsDrawerOpen, false, false));
    }

    public void ToggleAddContactsToChatDrawer()
    {
        AddContactsToChatDrawerOpen = !AddContactsToChatDrawerOpen;
        OnAddContactsToChatDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(AddContactsToChatDrawerOpen));
    }

    public void OpenAddContactsToChatDrawer()
    {
        AddContactsToChatDrawerOpen = true;
        OnAddContactsToChatDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(AddContactsToChatDrawerOpen));
    }

    public void CloseAddContactsToChatDrawer()
    {
        AddContactsToChatDrawerOpen = false;
        OnAddContactsToChatDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(AddContactsToChatDrawerOpen));
    }

    /// <summary>
    /// Opens with KnowledgeActionContext.None and no selected contacts. If no knowledgeCollectionId
    /// is passed, an empty string is sent.
    /// </summary>
    public async Task OpenKnowledgeActionDrawerAsync(KnowledgeItemTypeDM knowledgeItemType, object? itemContext = default, string knowledgeCollectionId = "", bool isDialogActive = false)
    {
        KnowledgeActionDrawerOpen = true;
        if (OnKnowledgeActionDrawerOpenChangedAsync is not null)
            await OnKnowledgeActionDrawerOpenChangedAsync.InvokeAsync(this, new KnowledgeActionDrawerEventArgs(true, knowledgeItemType, itemContext, knowledgeCollectionId, KnowledgeActionContext.None, default, isDialogActive));
    }

    /// <summary>
    /// Variant that carries a contact list and a video choice. It always sends an empty collection
    /// id and a false dialog flag.
    /// </summary>
    public async Task OpenKnowledgeActionDrawerWithSelectedContactsAsync(KnowledgeItemTypeDM knowledgeItemType, List<ContactDM> selectedContacts, bool withVideo = false)
    {
        KnowledgeActionDrawerOpen = true;
        if (OnKnowledgeActionDrawerOpenChangedAsync is not null)
            await OnKnowledgeActionDrawerOpenChangedAsync.InvokeAsync(this, new KnowledgeActionDrawerEventArgs(true, knowledgeItemType, default, "", KnowledgeActionContext.None, selectedContacts, false, withVideo));
    }

    /// <summary>
    /// A null collection item is forwarded as is. Closing sends default for the item and false for
    /// the dialog flag.
    /// </summary>
    public void OpenKCPreviewDrawer(KnowledgeCollectionDM? knowledgeCollectionItem = null, bool isDialogActive = false)
    {
        KCPreviewDrawerOpen = true;
        OnKCPreviewDrawerOpenChanged?.Invoke(this, new KCPreviewDrawerEventArgs(true, knowledgeCollectionItem, isDialogActive));
    }

    /// <summary>
    /// Reports a context change while leaving KnowledgeActionDrawerOpen as it is. The payload
    /// always says isOpen true, item type None and no contacts, whatever the real flag is.
    /// </summary>
    public void OnKnowledgeActionContextChanged(KnowledgeActionContext knowledgeActionContext)
    {
        OnKnowledgeActionContextChangedCallback?.Invoke(this, new KnowledgeActionDrawerEventArgs(true, KnowledgeItemTypeDM.None, default, "", knowledgeActionContext, null));
    }

    /// <summary>
    /// Sends a reset payload with item type None, no context, an empty collection id and no
    /// contacts, so handlers can clear their state.
    /// </summary>
    public async Task CloseKnowledgeActionDrawerAsync()
    {
        KnowledgeActionDrawerOpen = false;
        if (OnKnowledgeActionDrawerOpenChangedAsync is not null)
            await OnKnowledgeActionDrawerOpenChangedAsync.InvokeAsync(this, new KnowledgeActionDrawerEventArgs(false, KnowledgeItemTypeDM.None, default, "", KnowledgeActionContext.None, default));
    }

    public void CloseKCPreviewDrawer()
    {
        KCPreviewDrawerOpen = false;
        OnKCPreviewDrawerOpenChanged?.Invoke(this, new KCPreviewDrawerEventArgs(false, default, false));
    }

    /// <summary>
    /// Toggle and Open send no suggested response. Only the Close method below can carry one.
    /// </summary>
    public void ToggleIdaChatSuggestionsDrawer()
    {
        IdaChatSuggestionsDrawerOpen = !IdaChatSuggestionsDrawerOpen;
        OnIdaChatSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaChatSuggestionsDrawerOpen));
    }

    public void OpenIdaChatSuggestionsDrawer()
    {
        IdaChatSuggestionsDrawerOpen = true;
        OnIdaChatSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaChatSuggestionsDrawerOpen));
    }

    /// <summary>
    /// This is the only path by which a suggestion reaches subscribers of this drawer. It arrives
    /// together with the closed state.
    /// </summary>
    public void CloseIdaChatSuggestionsDrawer(IdaSuggestedResponseDM? suggestResponse = null)
    {
        IdaChatSuggestionsDrawerOpen = false;
        OnIdaChatSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaChatSuggestionsDrawerOpen, suggestResponse));
    }

    /// <summary>
    /// Only relays the value to subscribers and stores nothing, so repeated calls with the same
    /// value each raise the event.
    /// </summary>
    public void FireIdaStartStopButtonToggled(bool start)
    {
        var args = new IdaStartStopEventArgs(start);
        OnIdaStartStopButtonToggled?.Invoke(this, args);
    }

    public void ToggleIdaCaptionSuggestionsDrawer()
    {
        IdaCaptionSuggestionsDrawerOpen = !IdaCaptionSuggestionsDrawerOpen;
        OnIdaCaptionSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaCaptionSuggestionsDrawerOpen));
    }

    public void OpenIdaCaptionSuggestionsDrawer()
    {
        IdaCaptionSuggestionsDrawerOpen = true;
        OnIdaCaptionSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaCaptionSuggestionsDrawerOpen));
    }

    public void CloseIdaCaptionSuggestionsDrawer(IdaSuggestedResponseDM? suggestResponse = null)
    {
        IdaCaptionSuggestionsDrawerOpen = false;
        OnIdaCaptionSuggestionsDrawerOpenChanged?.Invoke(this, new IdaSuggestionsDrawerEventArgs(IdaCaptionSuggestionsDrawerOpen, suggestResponse));
    }

    /// <summary>
    /// This class has no Open method for camera options, so ToggleCameraOptionsDrawer is the only
    /// way to set the flag to true.
    /// </summary>
    public void CloseCameraOptionsDrawer()
    {
        CameraOptionsDrawerOpen = false;
        OnCameraOptionsDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(CameraOptionsDrawerOpen));
    }

    public void ToggleCameraOptionsDrawer()
    {
        CameraOptionsDrawerOpen = !CameraOptionsDrawerOpen;
        OnCameraOptionsDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(CameraOptionsDrawerOpen));
    }

    /// <summary>
    /// Closing sends null for the meeting, the time and the collection id.
    /// </summary>
    public void CloseMeetingScheduleDrawer()
    {
        MeetingScheduleDrawerOpen = false;
        OnMeetingScheduleDrawerOpenChanged?.Invoke(this, new MeetingEventArgs(MeetingScheduleDrawerOpen, null, null, null));
    }

    /// <summary>
    /// Forwards the caller's meeting, time and collection id unchanged. Any of them may be null,
    /// for example to open the drawer with nothing filled in.
    /// </summary>
    public void OpenMeetingScheduleDrawer(MeetingDM meeting = null, DateTime? selectedTime = null, string? knowledgeCollectionId = null)
    {
        MeetingScheduleDrawerOpen = true;
        OnMeetingScheduleDrawerOpenChanged?.Invoke(this, new MeetingEventArgs(MeetingScheduleDrawerOpen, meeting, selectedTime, knowledgeCollectionId));
    }

    public void CloseMeetingKCSelectorDrawer()
    {
        MeetingKCSelectorOpen = false;
        OnMeetingKCSelectorDrawerOpenChanged?.Invoke(this, new MeetingEventArgs(MeetingKCSelectorOpen, null, null, null));
    }

    /// <summary>
    /// Opens with all payload fields null, so the event carries only the open state.
    /// </summary>
    public void OpenMeetingKCSelectorDrawer()
    {
        MeetingKCSelectorOpen = true;
        OnMeetingKCSelectorDrawerOpenChanged?.Invoke(this, new MeetingEventArgs(MeetingKCSelectorOpen, null, null, null));
    }

    public void CloseMeetingParticipantSelectorDrawer()
    {
        MeetingParticipantSelectorOpen = false;
        OnMeetingParticipantSelectorDrawerOpenChanged?.Invoke(this, new MeetingParticipantSelectorEventArgs(MeetingParticipantSelectorOpen, false));
    }

    /// <summary>
    /// The caller's updateMeetingOnConfirm reaches subscribers only through this open event. The
    /// matching close always sends false.
    /// </summary>
    public void OpenMeetingParticipantSelectorDrawer(bool updateMeetingOnConfirm)
    {
        MeetingParticipantSelectorOpen = true;
        OnMeetingParticipantSelectorDrawerOpenChanged?.Invoke(this, new MeetingParticipantSelectorEventArgs(MeetingParticipantSelectorOpen, updateMeetingOnConfirm));
    }

    public void CloseMeetingJoinDrawer()
    {
        MeetingJoinDrawerOpen = false;
        OnMeetingJoinDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(MeetingJoinDrawerOpen));
    }

    public void OpenMeetingJoinDrawer()
    {
        MeetingJoinDrawerOpen = true;
        OnMeetingJoinDrawerOpenChanged?.Invoke(this, new DrawerEventArgs(MeetingJoinDrawerOpen));
    }

    /// <summary>
    /// Closes each open drawer through its own Close method, so subscribers get the same event as a
    /// direct close, and drawers that are already closed raise nothing. Checks run in a fixed
    /// order, and each async close is awaited before the next check. The participants list flag and
    /// PersistentDrawerContent are left as they are. The method is virtual, so a subclass can
    /// extend the sweep.
    /// </summary>
    public virtual async Task CloseOpenDrawersAsync()
    {
        if (ContactsDrawerOpen)
            CloseContactsDrawer();

        if (AddContactsToChatDrawerOpen)
            CloseAddContactsToChatDrawer();

        if (ChatListDrawerOpen)
            await CloseChatListDrawerAsync();

        if (ChatDrawerOpen)
            CloseChatDrawer();

        if (KnowledgeActionDrawerOpen)
            await CloseKnowledgeActionDrawerAsync();

        if (KCPreviewDrawerOpen)
            CloseKCPreviewDrawer();

        if (IdaChatSuggestionsDrawerOpen)
            CloseIdaChatSuggestionsDrawer();

        if (IdaCaptionSuggestionsDrawerOpen)
            CloseIdaCaptionSuggestionsDrawer();

        if (CameraOptionsDrawerOpen)
            CloseCameraOptionsDrawer();

        if (MeetingScheduleDrawerOpen)
            CloseMeetingScheduleDrawer();

        if (MeetingKCSelectorOpen)
            CloseMeetingKCSelectorDrawer();

        if (MeetingParticipantSelectorOpen)
            CloseMeetingParticipantSelectorDrawer();

        if (MeetingJoinDrawerOpen)
            CloseMeetingJoinDrawer();

        if (CallMediaDrawerOpen)
            CloseCallMediaDrawer();

        // Runs last and unconditionally, whatever the state of the flags above.
        _knowledgeCollectionDrawerManager.CloseOpenKCDrawers();
    }

    /// <summary>
    /// Only the chat content carries a nested ChatDrawerEventArgs with the thread id. The other
    /// persistent contents send just the enum value.
    /// </summary>
    public void OpenPersistentChatDrawer(string chatThreadId)
    {
        PersistentDrawerContent = PersistentDrawerContent.Chat;
        OnPersistentDrawerOpenChanged?.Invoke(this, new PersistentDrawerEventArgs(PersistentDrawerContent, new ChatDrawerEventArgs(true, chatThreadId)));
    }

    public void OpenPersistentIdaCaptionSuggestionsDrawer()
    {
        PersistentDrawerContent = PersistentDrawerContent.IdaCaptions;
        OnPersistentDrawerOpenChanged?.Invoke(this, new PersistentDrawerEventArgs(PersistentDrawerContent));
    }

    public void OpenPersistentParticpantsListDrawer()
    {
        PersistentDrawerContent = PersistentDrawerContent.ParticipantsList;
        OnPersistentDrawerOpenChanged?.Invoke(this, new PersistentDrawerEventArgs(PersistentDrawerContent));
    }

    public void OpenPersistentCallMediaDrawer()
    {
        PersistentDrawerContent = PersistentDrawerContent.CallMedia;
        OnPersistentDrawerOpenChanged?.Invoke(this, new PersistentDrawerEventArgs(PersistentDrawerContent));
    }

    /// <summary>
    /// Setting None is how the persistent slot reports that it is closed, and handlers receive None
    /// as the content.
    /// </summary>
    public void ClosePersistentDrawer()
    {
        PersistentDrawerContent = PersistentDrawerContent.None;
        OnPersistentDrawerOpenChanged?.Invoke(this, new PersistentDrawerEventArgs(PersistentDrawerContent));
    }
}
