/*
 * Keeps the open or closed state and display options of the app's many side drawers, mirroring
 * events that the injected drawer manager raises. Subscriptions are made only after the first
 * render, so events raised earlier are not seen here, and Dispose removes the same set. Each
 * handler copies its event arguments into private fields and calls StateHasChanged so the markup
 * re-renders with the new values. Breakpoint and navigation changes ask the manager to open or
 * close certain drawers. The fields here change only when the manager answers with an open-changed
 * event.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Settings;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;
using Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection.Drawers;
using Selrodex.UnifiedClient.SharedUI.Components.Meetings;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Ida;
using Selrodex.UnifiedClient.Utility.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.Call;
using Microsoft.AspNetCore.Components.Authorization;
using Selrodex.UnifiedClient.SharedUI.Components.Camera;
using Microsoft.AspNetCore.Components.Routing;

namespace Selrodex.UnifiedClient.SharedUI.Shared;

public partial class AllDrawers : NowComponent, IDisposable
{
    private const string InfoIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M11 7h2v2h-2zm0 4h2v6h-2zm1-9C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8z\"/>";
    private const string BackIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>";
    private const string PauseIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19h4V5H6v14zm8-14v14h4V5h-4z\"/>";
    private const string PlayIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M8 5v14l11-7z\"/>";
    private const string MoreIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 10c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm12 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm-6 0c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"/>";

    /// <summary>
    /// Registers HandleBreakpointChangedAsync with the base component, so drawer visibility is
    /// re-evaluated whenever the layout breakpoint changes.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeTracking("shared", "allDrawers");
        StartProcessingBreakpointChanges(HandleBreakpointChangedAsync);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Subscribing only on the first render keeps each handler attached once; doing it on every
        // render would stack duplicate delegates, and each event would then run its handler
        // several times.
        if (firstRender)
        {
            drawerManager!.OnChatListDrawerOpenChanged += OnChatListDrawerOpenChanged;
            drawerManager.OnChatDrawerOpenChanged += OnChatDrawerOpenChanged;
            drawerManager.OnContactsDrawerOpenChanged += OnContactsDrawerOpenChanged;
            drawerManager.OnAddContactsToChatDrawerOpenChanged += OnAddContactsToChatDrawerOpenChanged;
            drawerManager.OnKnowledgeActionDrawerOpenChangedAsync += OnKnowledgeActionDrawerOpenChangedAsync;
            drawerManager.OnKCPreviewDrawerOpenChanged += OnKCPreviewDrawerOpenChanged;
            drawerManager.OnPersistentDrawerOpenChanged += OnPersistentDrawerOpenChanged;
            drawerManager.OnKnowledgeActionContextChangedCallback += OnKnowledgeActionContextChanged;
            drawerManager.OnIdaChatSuggestionsDrawerOpenChanged += OnIdaChatSuggestionsDrawerOpenChanged;
            drawerManager.OnIdaCaptionSuggestionsDrawerOpenChanged += OnIdaCaptionSuggestionsDrawerOpenChanged;
            drawerManager.OnCameraOptionsDrawerOpenChanged += OnCameraOptionsDrawerOpenChanged;
            drawerManager.OnMeetingScheduleDrawerOpenChanged += OnMeetingScheduleDrawerOpenChanged;
            drawerManager.OnMeetingKCSelectorDrawerOpenChanged += OnMeetingKCSelectorDrawerOpenChanged;
            drawerManager.OnMeetingParticipantSelectorDrawerOpenChanged += OnMeetingParticipantSelectorDrawerOpenChanged;
            drawerManager.OnMeetingJoinDrawerOpenChanged += OnMeetingJoinDrawerOpenChanged;
            drawerManager.OnParticipantsListDrawerOpenChanged += OnParticipantsListDrawerOpenChanged;
            drawerManager.OnCallMediaDrawerOpenChanged += OnCallMediaDrawerOpenChanged;
            // Navigation events close the call-only drawers when the user leaves the call page, as
            // OnLocationChanged shows.
            navMan!.LocationChanged += OnLocationChanged;
        }
    }
    
    /// <summary>
    /// The class re-declares IDisposable, so disposal through the interface maps to this method
    /// rather than the hidden base one. It removes every handler added in OnAfterRender and then
    /// calls base.Dispose, so the manager keeps no reference to a disposed component.
    /// </summary>
    public new void Dispose()
    {
        drawerManager!.OnChatListDrawerOpenChanged -= OnChatListDrawerOpenChanged;
        drawerManager.OnChatDrawerOpenChanged -= OnChatDrawerOpenChanged;
        drawerManager.OnContactsDrawerOpenChanged -= OnContactsDrawerOpenChanged;
        drawerManager.OnAddContactsToChatDrawerOpenChanged -= OnAddContactsToChatDrawerOpenChanged;
        drawerManager.OnKnowledgeActionDrawerOpenChangedAsync -= OnKnowledgeActionDrawerOpenChangedAsync;
        drawerManager.OnKCPreviewDrawerOpenChanged -= OnKCPreviewDrawerOpenChanged;
        drawerManager.OnPersistentDrawerOpenChanged -= OnPersistentDrawerOpenChanged;
        drawerManager.OnKnowledgeActionContextChangedCallback -= OnKnowledgeActionContextChanged;
        drawerManager.OnIdaChatSuggestionsDrawerOpenChanged -= OnIdaChatSuggestionsDrawerOpenChanged;
        drawerManager.OnIdaCaptionSuggestionsDrawerOpenChanged -= OnIdaCaptionSuggestionsDrawerOpenChanged;
        drawerManager.OnCameraOptionsDrawerOpenChanged -= OnCameraOptionsDrawerOpenChanged;

        drawerManager.OnMeetingScheduleDrawerOpenChanged -= OnMeetingScheduleDrawerOpenChanged;
        drawerManager.OnMeetingKCSelectorDrawerOpenChanged -= OnMeetingKCSelectorDrawerOpenChanged;
        drawerManager.OnMeetingParticipantSelectorDrawerOpenChanged -= OnMeetingParticipantSelectorDrawerOpenChanged;
        drawerManager.OnMeetingJoinDrawerOpenChanged -= OnMeetingJoinDrawerOpenChanged;
        drawerManager.OnParticipantsListDrawerOpenChanged -= OnParticipantsListDrawerOpenChanged;
        drawerManager.OnCallMediaDrawerOpenChanged -= OnCallMediaDrawerOpenChanged;

        navMan!.LocationChanged -= OnLocationChanged;

        base.Dispose();
    }

    /// <summary>
    /// On the chat page the chat list follows the layout: a mobile layout opens it and a wide
    /// layout closes it. A mobile layout also closes an open persistent drawer, while a wide layout
    /// closes the participants list and call media drawers. The checks read the local flags, so a
    /// drawer already closed is not asked to close again.
    /// </summary>
    private async Task HandleBreakpointChangedAsync()
    {
        if (navMan!.IsOnBasePage("/chat"))
        {
            if (LayoutViewModel.IsMobile)
                await drawerManager!.OpenChatListDrawerAsync();
            else
                await drawerManager!.CloseChatListDrawerAsync();
        }

        // The else-if means that on mobile with the persistent drawer already closed, nothing
        // further happens here.
        if (LayoutViewModel.IsMobile && _persistentDrawerOpen)
        {
            drawerManager!.ClosePersistentDrawer();
        }
        else if (!LayoutViewModel.IsMobile)
        {
            if (_participantListDrawerOpen)
                drawerManager!.CloseParticipantsListDrawer();

            if (_callMediaDrawerOpen)
                drawerManager!.CloseCallMediaDrawer();
        }
    }

    private Task OnChatListDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _chatListDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private void OnChatDrawerOpenChanged(object? sender, ChatDrawerEventArgs chatDrawerEventArgs)
    {
        _chatThreadId = chatDrawerEventArgs.chatThreadId;
        _chatDrawerOpen = chatDrawerEventArgs.isOpen;
        StateHasChanged();
    }

    private void OnContactsDrawerOpenChanged(object? sender, ContactsDrawerEventArgs contactsDrawerEventArgs)
    {
        _contactsDrawerOpen = contactsDrawerEventArgs.isOpen;
        _contactsDrawerDisplayAtTop = contactsDrawerEventArgs.displayDrawerAtTop;
        _contactsDrawerForAddingCallParticipant = contactsDrawerEventArgs.forAddingCallParticipant;
        StateHasChanged();
    }

    private void OnAddContactsToChatDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _addContactsToChatDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    /// <summary>
    /// The title is refreshed only on open, so after a close the previous title stays until the
    /// next open. On close, Reset still runs but gets an empty collection id and the default item
    /// type, while context, contacts and the video flag are passed through unchanged.
    /// </summary>
    private async Task OnKnowledgeActionDrawerOpenChangedAsync(object? sender, KnowledgeActionDrawerEventArgs knowledgeActionDrawerEventArgs)
    {
        _knowledgeActionDrawerOpen = knowledgeActionDrawerEventArgs.isOpen;
        _knowledgeActionDrawerDisplayAboveDialog = knowledgeActionDrawerEventArgs.IsDialogActive;

        if (_knowledgeActionDrawerOpen)
            _knowledgeActionTitle = KnowledgeCollectionStyles.KnowledgeActionTitleText(knowledgeActionDrawerEventArgs.KnowledgeItemType);

        // The KnowledgeAction reference may still be null, for example before the markup has
        // assigned it; in that case only the flags and title change.
        if (_knowledgeAction is not null)
        {
            await _knowledgeAction.Reset(_knowledgeActionDrawerOpen
                    ? knowledgeActionDrawerEventArgs.KnowledgeCollectionId : string.Empty,
                 _knowledgeActionDrawerOpen ? knowledgeActionDrawerEventArgs.KnowledgeItemType : default,
                 knowledgeActionDrawerEventArgs.ItemContext,
                 knowledgeActionDrawerEventArgs.SelectedContacts,
                 knowledgeActionDrawerEventArgs.WithVideo);
        }

        StateHasChanged();
    }

    /// <summary>
    /// Updates the open flag and title but leaves the display-above-dialog flag as it was. The Call
    /// context chooses the collection prompt, and every other context chooses the contacts prompt.
    /// </summary>
    private void OnKnowledgeActionContextChanged(object? sender, KnowledgeActionDrawerEventArgs knowledgeActionDrawerEventArgs)
    {
        _knowledgeActionDrawerOpen = knowledgeActionDrawerEventArgs.isOpen;

        if (_knowledgeActionDrawerOpen)
            _knowledgeActionTitle = knowledgeActionDrawerEventArgs.KnowledgeActionContext == KnowledgeActionContext.Call ?
                Strings.ChooseACollection : Strings.ChooseOneOrMoreContacts;

        StateHasChanged();
    }

    private void OnKCPreviewDrawerOpenChanged(object? sender, KCPreviewDrawerEventArgs kcPreviewDrawerEventArgs)
    {
        _kcPreviewDrawerOpen = kcPreviewDrawerEventArgs.isOpen;
        _kcPreviewDrawerDisplayAboveDialog = kcPreviewDrawerEventArgs.IsDialogActive;

        // Preview data is copied only on open, so closing keeps the last item for any later info
        // request. A null item on open gives an empty id and name and a null item.
        if (_kcPreviewDrawerOpen)
        {
            _knowledgeCollectionId = kcPreviewDrawerEventArgs.KnowledgeCollectionItem?.Id ?? string.Empty;
            _knowledgeCollectionItem = kcPreviewDrawerEventArgs.KnowledgeCollectionItem;
            _kcPreviewName = kcPreviewDrawerEventArgs.KnowledgeCollectionItem?.Name ?? string.Empty;
        }
        
        StateHasChanged();
    }

    private void OnPersistentDrawerOpenChanged(object? sender, PersistentDrawerEventArgs drawerEventArgs)
    {
        _persistentDrawerOpen = drawerEventArgs.isOpen;

        // Show receives the whole event argument and runs only on open and only when the
        // PersistentDrawer reference exists; closing only clears the flag.
        if (_persistentDrawerOpen)
            _persistentDrawer?.Show(drawerEventArgs);

        StateHasChanged();
    }

    private void OnIdaChatSuggestionsDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _idaChatSuggestionsDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    /// <summary>
    /// The field is flipped first and its negation is sent. Starting from false, the field becomes
    /// true and false is fired; the next toggle makes it false and fires true.
    /// </summary>
    private void HandleIdaChatSuggestionStartStopToggled()
    {
        _idaToggle = !_idaToggle;

        drawerManager!.FireIdaStartStopButtonToggled(!_idaToggle);
    }

    private void OnIdaCaptionSuggestionsDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _idaCaptionSuggestionsDrawerOpen = drawerEventArgs.isOpen;

        StateHasChanged();
    }

    /// <summary>
    /// This drawer's state is kept here only and is not routed through the drawer manager, so no
    /// event reports its changes.
    /// </summary>
    private void ToggleClosedCaptionsSettingsDrawer()
    {
        _closedCaptionsSettingsDrawerOpen = !_closedCaptionsSettingsDrawerOpen;
    }

    private void OnCameraOptionsDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _cameraOptionsDrawerOpen = drawerEventArgs.isOpen;

        StateHasChanged();
    }

    /// <summary>
    /// Shows the add-participant title when the contacts drawer was opened to add someone to a
    /// call, and the plain contacts title otherwise.
    /// </summary>
    private String _contactsDrawerTitle => _contactsDrawerForAddingCallParticipant ? Strings.AddParticipant : Strings.Contacts;

    private void OnMeetingScheduleDrawerOpenChanged(object? sender, MeetingEventArgs drawerEventArgs)
    {
        _meeting = drawerEventArgs.Meeting;
        // A missing CurrentTime falls back to the clock when the event is handled, not when the
        // component was created.
        _meetingDateTimeSelected = drawerEventArgs.CurrentTime ?? DateTime.Now;
        _meetingKnowledgeCollectionId = drawerEventArgs.KnowledgeCollectionId;
        _meetingScheduleDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    /// <summary>
    /// A meeting with a non-empty Id is treated as an edit. A null meeting, or one with no Id yet,
    /// gives the new-meeting title.
    /// </summary>
    private String _meetingScheduleDrawerTitle => !string.IsNullOrEmpty(_meeting?.Id) ? Strings.EditMeeting : Strings.NewMeeting;

    /// <summary>
    /// Only the open flag is used; the meeting data in the arguments is ignored for this drawer.
    /// </summary>
    private void OnMeetingKCSelectorDrawerOpenChanged(object? sender, MeetingEventArgs drawerEventArgs)
    {
        _meetingKCSelectorDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    private void OnMeetingParticipantSelectorDrawerOpenChanged(object? sender, MeetingParticipantSelectorEventArgs drawerEventArgs)
    {
        _meetingParticipantSelectorDrawerOpen = drawerEventArgs.isOpen;
        // Stored so the selector drawer knows whether confirming should update the meeting or only
        // return the choice.
        _meetingParticipantSelectorDrawerUpdateMeetingOnConfirm = drawerEventArgs.UpdateMeetingOnConfirm;
        StateHasChanged();
    }

    private void OnMeetingJoinDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _meetingJoinDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    private void OnParticipantsListDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _participantListDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    private void OnCallMediaDrawerOpenChanged(object? sender, DrawerEventArgs drawerEventArgs)
    {
        _callMediaDrawerOpen = drawerEventArgs.isOpen;
        StateHasChanged();
    }

    /// <summary>
    /// Runs on every navigation. Leaving the call base page closes the participants list and call
    /// media drawers if they are open, which matches the wide-layout rule in
    /// HandleBreakpointChangedAsync.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (!navMan!.IsOnBasePage("/call"))
        {
            if (_participantListDrawerOpen)
                drawerManager!.CloseParticipantsListDrawer();

            if (_callMediaDrawerOpen)
                drawerManager!.CloseCallMediaDrawer();
        }
    }

    private void OpenKCInfoDrawer()
    {
        // Passes the item remembered by the last preview open, which may be null if the preview
        // was opened without an item.
        kcDrawerManager!.OpenKCInfoDrawer(default, _knowledgeCollectionItem, true);
    }

    /// <summary>
    /// These services are nullable for injection but are dereferenced with ! throughout, so each
    /// handler assumes injection has already happened.
    /// </summary>
    [Inject] private NavigationManager? navMan { get; set; }
    [Inject] private IKnowledgeCollectionDrawerManager? kcDrawerManager { get; set; }
    [Inject] private IDrawerManager? drawerManager { get; set; }

    private bool _chatListDrawerOpen;
    private bool _chatDrawerOpen;
    private bool _contactsDrawerOpen;
    private bool _contactsDrawerDisplayAtTop;
    private bool _contactsDrawerForAddingCallParticipant;
    private bool _addContactsToChatDrawerOpen;
    private bool _knowledgeActionDrawerOpen;
    private bool _knowledgeActionDrawerDisplayAboveDialog;
    /// <summary>
    /// Set outside this code; while it is null, knowledge action events skip the Reset call.
    /// </summary>
    private KnowledgeAction? _knowledgeAction;
    private bool _kcPreviewDrawerOpen;
    private bool _kcPreviewDrawerDisplayAboveDialog;
    private KnowledgeCollectionDM? _knowledgeCollectionItem;
    private bool _persistentDrawerOpen;
    /// <summary>
    /// Shown only on open events, and only once this reference has been set.
    /// </summary>
    private PersistentDrawer? _persistentDrawer;
    private bool _participantListDrawerOpen;
    private bool _idaChatSuggestionsDrawerOpen;
    /// <summary>
    /// Holds the inverse of the last value fired by HandleIdaChatSuggestionStartStopToggled.
    /// </summary>
    private bool _idaToggle;
    private bool _idaCaptionSuggestionsDrawerOpen;
    private bool _closedCaptionsSettingsDrawerOpen;
    private bool _cameraOptionsDrawerOpen;
    private MeetingDM? _meeting;
    private string? _meetingKnowledgeCollectionId;
    private bool _meetingScheduleDrawerOpen;
    private bool _meetingKCSelectorDrawerOpen;
    private bool _meetingParticipantSelectorDrawerOpen;
    private bool _meetingParticipantSelectorDrawerUpdateMeetingOnConfirm;
    private bool _meetingJoinDrawerOpen;
    private bool _callMediaDrawerOpen;

    /// <summary>
    /// Starts at construction time and is replaced each time the meeting schedule drawer event
    /// arrives.
    /// </summary>
    private DateTime _meetingDateTimeSelected = DateTime.Now;
    /// <summary>
    /// Empty until the first chat drawer event supplies a thread id; later events overwrite it even
    /// when they close the drawer.
    /// </summary>
    private string _chatThreadId = string.Empty;
    private string _knowledgeActionTitle = string.Empty;
    /// <summary>
    /// These preview values are kept across closes and are replaced only by the next preview open.
    /// </summary>
    private string _knowledgeCollectionId = string.Empty;
    private string _kcPreviewName = string.Empty;
    private string _persistentDrawerTitle = string.Empty;
}
