/*
 * Contract for the app's side drawers: each drawer has an open flag, a change event, and open,
 * close and sometimes toggle methods. The persistent drawer is a single slot whose content is
 * given by PersistentDrawerContent and filled by the OpenPersistent methods. Most events use
 * EventHandler. The chat list and knowledge action events use AsyncEventHandler, matching their
 * Task-returning methods.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.VisualStudio.Threading;

namespace Selrodex.UnifiedClient.SharedUI;

public interface IDrawerManager
{
    bool ChatDrawerOpen { get; }
    bool ChatListDrawerOpen { get; }
    bool ContactsDrawerOpen { get; }
    bool AddContactsToChatDrawerOpen { get; }
    bool KnowledgeActionDrawerOpen { get; }
    bool KCPreviewDrawerOpen { get; }
    bool ParticipantsListDrawerOpen { get; }
    bool CallMediaDrawerOpen { get; }
    /// <summary>
    /// There is one value for the one persistent drawer, so it holds at most one kind of content at
    /// a time; the value is None when nothing is in it.
    /// </summary>
    PersistentDrawerContent PersistentDrawerContent { get; }
    bool IdaChatSuggestionsDrawerOpen { get; }
    bool IdaCaptionSuggestionsDrawerOpen { get; }
    bool CameraOptionsDrawerOpen { get; }
    bool MeetingActionDrawerOpen { get; }
    bool MeetingScheduleDrawerOpen { get; }
    bool MeetingKCSelectorOpen { get; }
    bool MeetingParticipantSelectorOpen { get; }
    bool MeetingJoinDrawerOpen { get; }
    event EventHandler<ChatDrawerEventArgs>? OnChatDrawerOpenChanged;
    /// <summary>
    /// AsyncEventHandler subscribers return a Task, unlike the plain EventHandler events around it.
    /// </summary>
    event AsyncEventHandler<DrawerEventArgs>? OnChatListDrawerOpenChanged;
    event EventHandler<ContactsDrawerEventArgs>? OnContactsDrawerOpenChanged;
    event EventHandler<DrawerEventArgs>? OnAddContactsToChatDrawerOpenChanged;
    event AsyncEventHandler<KnowledgeActionDrawerEventArgs>? OnKnowledgeActionDrawerOpenChangedAsync;
    event EventHandler<KCPreviewDrawerEventArgs>? OnKCPreviewDrawerOpenChanged;
    event EventHandler<PersistentDrawerEventArgs>? OnPersistentDrawerOpenChanged;
    /// <summary>
    /// A second, synchronous knowledge action event, tied by name to
    /// OnKnowledgeActionContextChanged below.
    /// </summary>
    event EventHandler<KnowledgeActionDrawerEventArgs>? OnKnowledgeActionContextChangedCallback;
    event EventHandler<IdaSuggestionsDrawerEventArgs>? OnIdaChatSuggestionsDrawerOpenChanged;
    event EventHandler<IdaSuggestionsDrawerEventArgs>? OnIdaCaptionSuggestionsDrawerOpenChanged;
    event EventHandler<DrawerEventArgs>? OnParticipantsListDrawerOpenChanged;
    event EventHandler<DrawerEventArgs>? OnCallMediaDrawerOpenChanged;
    event EventHandler<IdaStartStopEventArgs>? OnIdaStartStopButtonToggled;
    event EventHandler<DrawerEventArgs>? OnCameraOptionsDrawerOpenChanged;
    event EventHandler<MeetingEventArgs>? OnMeetingScheduleDrawerOpenChanged;
    event EventHandler<MeetingEventArgs>? OnMeetingKCSelectorDrawerOpenChanged;
    event EventHandler<MeetingParticipantSelectorEventArgs>? OnMeetingParticipantSelectorDrawerOpenChanged;
    event EventHandler<DrawerEventArgs>? OnMeetingJoinDrawerOpenChanged;
    Task ToggleChatListDrawerAsync();
    Task OpenChatListDrawerAsync();
    Task CloseChatListDrawerAsync();
    void ToggleChatDrawer(string chatThreadId);
    void OpenChatDrawer(string chatThreadId);
    void CloseChatDrawer();
    void OpenParticipantsListDrawer();
    void CloseParticipantsListDrawer();
    void OpenCallMediaDrawer();
    void CloseCallMediaDrawer();
    void ToggleContactsDrawer();
    /// <summary>
    /// Both flags default to false; callers set them only to show the drawer at the top or to pick
    /// a call participant.
    /// </summary>
    void OpenContactsDrawer(bool displayDrawerAtTop = false, bool forAddingCallParticipant = false);
    void CloseContactsDrawer();
    void ToggleAddContactsToChatDrawer();
    void OpenAddContactsToChatDrawer();
    void CloseAddContactsToChatDrawer();
    /// <summary>
    /// Only the item type is required; the context defaults to null, the collection id to an empty
    /// string and the dialog flag to false.
    /// </summary>
    Task OpenKnowledgeActionDrawerAsync(KnowledgeItemTypeDM knowledgeItemType, object? itemContext = default, string knowledgeCollectionId = "", bool isDialogActive = false);
    Task OpenKnowledgeActionDrawerWithSelectedContactsAsync(KnowledgeItemTypeDM knowledgeItemType, List<ContactDM> selectedContacts, bool withVideo = false);
    void OpenKCPreviewDrawer(KnowledgeCollectionDM? knowledgeCollectionItem = null, bool isDialogActive = false);
    void OnKnowledgeActionContextChanged(KnowledgeActionContext knowledgeActionContext);
    Task CloseKnowledgeActionDrawerAsync();
    void CloseKCPreviewDrawer();
    void ToggleIdaChatSuggestionsDrawer();
    void OpenIdaChatSuggestionsDrawer();
    /// <summary>
    /// The suggested response is optional; closing without one passes null.
    /// </summary>
    void CloseIdaChatSuggestionsDrawer(IdaSuggestedResponseDM? suggestResponse = null);
    void FireIdaStartStopButtonToggled(bool start);
    void ToggleIdaCaptionSuggestionsDrawer();
    void OpenIdaCaptionSuggestionsDrawer();
    void CloseIdaCaptionSuggestionsDrawer(IdaSuggestedResponseDM? suggestResponse = null);
    void CloseCameraOptionsDrawer();
    void ToggleCameraOptionsDrawer();
    void CloseMeetingScheduleDrawer();
    /// <summary>
    /// Every argument is optional: the meeting, the time and the collection id all default to null.
    /// </summary>
    void OpenMeetingScheduleDrawer(MeetingDM meeting = null, DateTime? selectedTime = null, string? knowledgeCollectionId = null);
    void CloseMeetingKCSelectorDrawer();
    void OpenMeetingKCSelectorDrawer();
    void CloseMeetingParticipantSelectorDrawer();
    /// <summary>
    /// The caller must state whether confirming the selection updates the meeting.
    /// </summary>
    void OpenMeetingParticipantSelectorDrawer(bool updateMeetingOnConfirm);
    void CloseMeetingJoinDrawer();
    void OpenMeetingJoinDrawer();
    Task CloseOpenDrawersAsync();
    /// <summary>
    /// Each OpenPersistent method corresponds to one non-None PersistentDrawerContent value;
    /// ClosePersistentDrawer is the single close for all of them.
    /// </summary>
    void OpenPersistentChatDrawer(string chatThreadId);
    void OpenPersistentIdaCaptionSuggestionsDrawer();
    void OpenPersistentParticpantsListDrawer();
    void OpenPersistentCallMediaDrawer();
    void ClosePersistentDrawer();
}
