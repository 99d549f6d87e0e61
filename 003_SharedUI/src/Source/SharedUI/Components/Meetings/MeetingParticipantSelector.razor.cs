/*
 * A Blazor component, built in C# rather than markup, that lets the user pick meeting participants
 * in one of two modes: contacts chosen from a searchable list with a group selector, or, when
 * IsAddingGuests is set, guests whose email address or phone number is typed in and submitted with
 * Enter. The working selection is kept in a private dictionary keyed by each participant's Key. It
 * is copied from the meeting view model in OnInitialized and written back through
 * SetMeetingParticipants on Confirm or when ParticipantSelectorClosed is called. Confirm first
 * tries to add any text still in the guest field, and it saves only if that succeeds. After every
 * render a JavaScript call measures the container's top offset so the panel's height can fill the
 * rest of the viewport.
 */
using System.Diagnostics.CodeAnalysis;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings
{
    /// <summary>
    /// To have a selector/search using both groups and contacts we have to create a 
    /// container for the search and selector. Once that's done we attach both the search and the 
    /// selector to the same icon adornment. Clicking that icon adornment expands/collapses the selector.
    /// This meant we had to make 2 components (search and selector) which can operate independently,
    /// but are also dependent on each other for expanding/collapsing together.
    /// 
    /// At this time, we do not have a "component" for searching (search fields are coded into 3 spots)
    /// so some styling, animating and consistency/efficiency may be gained by creating a true search
    /// component that will remove the coding redundancies ("stylings") for search.
    /// 
    /// **Updated note (Dec 2023): Recently moved all "participants" into its own "selector". Is now a use case for 
    /// three circles surrounding 1 circle, or three points on a triangle. This participant selector makes sense
    /// to have the contact selection as components of a single search selector, which can open Meetings or 
    /// Messages or Teams, for the meaning of participants for those categories.
    /// 
    /// Additionally, Meeting participants are also less restricted and can include phone numbers and email addresses
    /// so the code and validations will need to adjust for that fact.
    /// </summary>
    public class MeetingParticipantSelector : NowComponent, IDisposable
    {
        /// <summary>
        /// Used only in OnAfterRenderAsync, to call the GetTopOfElementById script function.
        /// </summary>
        [Inject]
        IJSRuntime JS { get; set; }

        [Inject]
        MudBlazor.ISnackbar snackbar { get; set; }

        [Inject]
        IDrawerManager drawerManager { get; set; }

        [Inject]
        IClipboardViewModel clipboardViewModel { get; set; }

        [Inject]
        IContactsViewModel contactsViewModel { get; set; }

        [Inject]
        ICreateOrUpdateMeetingViewModel createMeetingViewModel { get; set; }

        /// <summary>
        /// Starts as a plain instance so the adornment callback has a target on the first render.
        /// The callback is bound to whatever instance this field holds when BuildSearchField runs,
        /// so later renders bind the component captured at sequence 57.
        /// </summary>
        ContactsGroupSelector _groupsSelector = new ContactsGroupSelector();
        /// <summary>
        /// Text of the guest input. It is updated on every keystroke and cleared only after a guest
        /// is added successfully.
        /// </summary>
        string _participantText = string.Empty;
        /// <summary>
        /// Replaced by a new instance when an add fails, and reset when the guest text changes or
        /// the alert's close icon is clicked.
        /// </summary>
        AlertNotificationHelper _notification = new AlertNotificationHelper();
        /// <summary>
        /// Both branches of BuildSearchField capture into this one field, so it always refers to
        /// whichever text field was last rendered.
        /// </summary>
        MudTextField<string> _searchField;

        // default the _adornmentType to None so it can
        // be replaced with "selector" control if needed
        private MudBlazor.Adornment _adornmentType
        {
            get
            {
                // The dropdown adornment appears only when at least one contact group exists. With
                // zero groups the field shows no icon, so the groups selector can't be opened.
                return contactsViewModel.ContactGroups.Count > 0 ?
                    MudBlazor.Adornment.End : MudBlazor.Adornment.None;
            }
        }

        //keeps track of all the participants in the search
        Dictionary<string, MeetingParticipantDM> _meetingParticipants = new Dictionary<string, MeetingParticipantDM>();

        /// <summary>
        /// Specifies if the user is adding guests that checkbox selectors 
        /// are not needed for the search
        /// </summary>
        [Parameter]
        public bool IsAddingGuests { get; set; } = false;

        /// <summary>
        /// Specifies if the selected participants are added to the current
        /// meeting when the selection is confirmed
        /// </summary>
        [Parameter]
        public bool UpdateMeetingOnConfirm { get; set; } = false;

        /// <summary>
        /// Pixel offset of the container from the top of the page, filled in by OnAfterRenderAsync.
        /// At 0 on the first render, the height is the whole viewport.
        /// </summary>
        private int _containerTop = 0;
        /// <summary>
        /// If ViewportHeightStr were "100vh" and the container top were 120, the height would be
        /// "calc(100vh - 120px)", so the panel ends at the bottom of the viewport.
        /// </summary>
        private string _containerHeight { get { return $"calc({LayoutViewModel.ViewportHeightStr} - {_containerTop}px)"; } }

        /// <summary>
        /// Lays out a fixed-height flex column with a growing selector area on top and a button row
        /// at the bottom that keeps its natural size.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are constants that Blazor uses to match frames between renders.
            // Across this method and its helpers they stay unique, so any new frame needs an
            // unused number rather than a computed or reused one.
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "id", "meeting-participant-selector-container");
            builder.AddComponentParameter(2, "Height", _containerHeight);
            builder.AddComponentParameter(3, "Class", "d-flex flex-column");
            builder.AddComponentParameter(4, "Outlined", false);
            builder.AddComponentParameter(5, "Elevation", 0);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "flex-grow-1");
                // Flex items default to a minimum height of auto. Without min-height 0, a long
                // contact list would grow this area and push the buttons out of the fixed-height
                // container.
                content.AddAttribute(9, "style", "min-height: 0;");
                content.OpenComponent<MudPaper>(10);
                content.AddComponentParameter(11, "Class", "d-flex flex-column");
                content.AddComponentParameter(12, "Height", "100%");
                content.AddComponentParameter(13, "Outlined", false);
                content.AddComponentParameter(14, "Elevation", 0);
                content.AddAttribute(15, "ChildContent", (RenderFragment)BuildSelectorContent);
                content.CloseComponent();
                content.CloseElement();

                // The button row is flex-initial, so it keeps its own height while the area above
                // takes the rest.
                content.OpenElement(80, "div");
                content.OpenComponent<MudStack>(81);
                content.AddComponentParameter(82, "Row", true);
                content.AddComponentParameter(83, "Justify", (Justify?)Justify.FlexEnd);
                content.AddComponentParameter(84, "Class", "ma-4 flex-initial");
                content.AddAttribute(85, "ChildContent", (RenderFragment)BuildButtons);
                content.CloseComponent();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }

        private void BuildSelectorContent(RenderTreeBuilder builder)
        {
            // The chips and the text field share one outlined field, so they look like a single
            // input.
            builder.OpenComponent<MudField>(16);
            builder.AddComponentParameter(17, "Variant", Variant.Outlined);
            builder.AddComponentParameter(18, "InnerPadding", false);
            builder.AddComponentParameter(19, "Class", "ma-0 pa-2 px-4 flex-initial");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)BuildSearchField);
            builder.CloseComponent();

            // Guest mode shows a hint about submitting with Enter. Contact mode shows the
            // currently selected groups instead.
            if (IsAddingGuests)
            {
                builder.OpenComponent<MudText>(58);
                builder.AddComponentParameter(59, "Typo", Typo.body2);
                builder.AddComponentParameter(60, "Class", "mt-n1 px-4 flex-initial");
                builder.AddAttribute(61, "ChildContent", (RenderFragment)(text => text.AddContent(62, Strings.ClickEnterToSubmit)));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<ContactsGroupsSelected>(63);
                builder.CloseComponent();
            }

            // The error alert exists only in guest mode and only while the notification is
            // visible. Closing it resets the notification, which hides the alert.
            if (IsAddingGuests && (_notification?.Visible ?? false))
            {
                builder.OpenComponent<MudAlert>(64);
                builder.AddComponentParameter(65, "Class", "mx-4 my-2 pa-2");
                builder.AddComponentParameter(66, "Severity", _notification.Severity);
                builder.AddComponentParameter(67, "Variant", Variant.Filled);
                builder.AddComponentParameter(68, "ShowCloseIcon", true);
                builder.AddComponentParameter(69, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => { _notification.Reset(); }));
                builder.AddAttribute(70, "ChildContent", (RenderFragment)(alert => alert.AddContent(71, _notification?.Text)));
                builder.CloseComponent();
            }

            if (!IsAddingGuests)
            {
                // Each contact is wrapped in a clickable div, and its CSS class is recomputed from
                // the selection dictionary on every render.
                builder.OpenComponent<ContactsList>(72);
                builder.AddAttribute(73, "ItemTemplate", (RenderFragment<ContactDM>)(contact => item =>
                {
                    item.OpenElement(74, "div");
                    // A click toggles the contact in or out of the working selection.
                    item.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ToggleContactSelected(contact); }));
                    item.AddAttribute(76, "class", GetContactContainerClass(contact));
                    item.OpenComponent<ContactListItem>(77);
                    item.AddComponentParameter(78, "Contact", contact);
                    item.CloseComponent();
                    item.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        private void BuildSearchField(RenderTreeBuilder builder)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "search-bar-chips-container");
            // User participants always get a chip. Email and phone participants are shown only
            // while the meeting allows guests, although they stay in the dictionary either way.
            foreach (var participant in _meetingParticipants)
            {
                if (participant.Value is UserParticipantDM || createMeetingViewModel.MeetingParameters.AllowGuests)
                {
                    builder.OpenComponent<MeetingParticipantChip>(23);
                    builder.AddComponentParameter(24, "Participant", participant.Value);
                    // OnClose is a plain Action rather than an EventCallback, so
                    // ParticipantChipOnClose has to call StateHasChanged itself for the chip to
                    // disappear.
                    builder.AddComponentParameter(25, "OnClose", new Action<MeetingParticipantDM>(ParticipantChipOnClose));
                    // Keying each chip by its participant key keeps the remaining chips matched to
                    // their participants when one in the middle is removed.
                    builder.SetKey(participant.Key);
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();

            if (IsAddingGuests)
            {
                builder.OpenComponent<MudTextField<string>>(26);
                builder.AddComponentParameter(27, "id", BuildId("guestTerm"));
                // Immediate makes TextChanged fire on every keystroke, so _participantText is
                // current when Enter or Confirm reads it.
                builder.AddComponentParameter(28, "Immediate", true);
                builder.AddComponentParameter(29, "Style", "margin-top:0px");
                builder.AddComponentParameter(30, "Clearable", true);
                builder.AddComponentParameter(31, "Underline", false);
                builder.AddComponentParameter(32, "Margin", Margin.Dense);
                builder.AddComponentParameter(33, "Placeholder", Strings.GuestsEmailOrPhone);
                builder.AddComponentParameter(34, "Variant", Variant.Text);
                builder.AddComponentParameter(35, "OnKeyDown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnEnterPressed));
                builder.AddComponentParameter(36, "Text", _participantText);
                builder.AddComponentParameter(37, "TextChanged", EventCallback.Factory.Create<string>(this, text =>
                {
                    _participantText = text;
                    // Typing hides any earlier error, so a stale message doesn't sit under edited
                    // text.
                    HandleGuestTextChanged();
                }));
                builder.AddComponentReferenceCapture(38, field => _searchField = (MudTextField<string>)field);
                builder.CloseComponent();
            }
            else
            {
                // In contact mode the text field is bound to the view model's SearchTerm. Each
                // change updates the term, and the search command runs only once input pauses.
                builder.OpenComponent<MudTextField<string>>(39);
                builder.AddComponentParameter(40, "id", BuildId("contactSearchTerm"));
                builder.AddComponentParameter(41, "Value", contactsViewModel.SearchTerm);
                builder.AddComponentParameter(42, "TextChanged", EventCallback.Factory.Create<string>(this, HandleSearchTextChanged));
                builder.AddComponentParameter(43, "Clearable", true);
                // MudBlazor treats this interval as milliseconds, so the search starts half a
                // second after the last keystroke.
                builder.AddComponentParameter(44, "DebounceInterval", 500d);
                builder.AddComponentParameter(45, "OnDebounceIntervalElapsed", EventCallback.Factory.Create<string>(this, HandleSearchTextDebounceIntervalElapsed));
                builder.AddComponentParameter(46, "Underline", false);
                builder.AddComponentParameter(47, "Margin", Margin.Dense);
                builder.AddComponentParameter(48, "Placeholder", Strings.Search);
                builder.AddComponentParameter(49, "Style", "margin-top:0px");
                builder.AddComponentParameter(50, "Variant", Variant.Text);
                builder.AddComponentParameter(51, "Adornment", _adornmentType);
                builder.AddComponentParameter(52, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7 10l5 5 5-5z\"/>");
                // Clicking the adornment opens the groups selector rendered just below.
                builder.AddComponentParameter(53, "OnAdornmentClick", EventCallback.Factory.Create<MouseEventArgs>(this, _groupsSelector.OpenGroupsSelectorAsync));
                builder.AddComponentReferenceCapture(54, field => _searchField = (MudTextField<string>)field);
                builder.CloseComponent();

                // Rendered only in contact mode. Its reference replaces the placeholder held in
                // _groupsSelector.
                builder.OpenComponent<ContactsGroupSelector>(56);
                builder.AddComponentReferenceCapture(57, selector => _groupsSelector = (ContactsGroupSelector)selector);
                builder.CloseComponent();
            }
        }

        private void BuildButtons(RenderTreeBuilder builder)
        {
            // Copy Link appears only when there is a current meeting with a link to copy. Both
            // buttons are disabled while the view model is busy.
            if (createMeetingViewModel.CurrentMeeting != null)
            {
                builder.OpenComponent<MudButton>(86);
                builder.AddComponentParameter(87, "Variant", Variant.Outlined);
                builder.AddComponentParameter(88, "Color", Color.Primary);
                builder.AddComponentParameter(89, "Style", "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);");
                builder.AddComponentParameter(90, "Disabled", createMeetingViewModel.IsBusy);
                builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyMeetingLink));
                builder.AddAttribute(92, "ChildContent", (RenderFragment)(text => text.AddContent(93, Strings.CopyLink)));
                builder.CloseComponent();
            }

            // Confirm is always shown. The work it starts is in ConfirmClicked.
            builder.OpenComponent<MudButton>(94);
            builder.AddComponentParameter(95, "Variant", Variant.Filled);
            builder.AddComponentParameter(96, "Color", Color.Primary);
            builder.AddComponentParameter(97, "Style", "background-color:var(--mud-palette-info-darken);");
            builder.AddComponentParameter(98, "Disabled", createMeetingViewModel.IsBusy);
            builder.AddComponentParameter(99, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmClicked));
            builder.AddAttribute(100, "ChildContent", (RenderFragment)(text => text.AddContent(101, Strings.Confirm)));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("meetings", "participant", "selector");

            SetBindingContext(createMeetingViewModel);

            StartProcessingViewportSizeChanges();

            // Builds a new dictionary with the view model's keys and values, so adding or removing
            // entries here doesn't change the view model's collection until the selection is
            // written back.
            _meetingParticipants = createMeetingViewModel.MeetingParticipants.ToDictionary(p => p.Key, p => p.Value);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Measures the container after every render, because its position can move when
            // content above it changes.
            var containerTop = await JS.InvokeAsync<int>("GetTopOfElementById", "meeting-participant-selector-container");
            _containerTop = containerTop;

            // On the first render, the height was computed with a top of 0. Rendering again
            // applies the measured value. On later renders the new value is stored and takes
            // effect on the next render.
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// Builds a UserParticipantDM only to get the key this contact would have. If Remove finds
        /// that key, the contact is deselected; otherwise it is added.
        /// </summary>
        private void ToggleContactSelected(ContactDM contact)
        {
            try
            {
                var email = new UserParticipantDM() { Contact = contact };
                var key = email.Key;

                if (!_meetingParticipants.Remove(key))
                {
                    _meetingParticipants.Add(key, email);
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is ArgumentNullException)
            {
                Console.WriteLine(ex.Message);
                return;
            }
        }

        /// <summary>
        /// Uses the same key derivation as ToggleContactSelected, so the highlight matches what a
        /// click would toggle. If the key throws ArgumentNullException, the contact is shown as
        /// unselected.
        /// </summary>
        private string GetContactContainerClass(ContactDM contact)
        {
            bool isSelected = false;
            try
            {
                var participant = new UserParticipantDM() { Contact = contact };
                isSelected = _meetingParticipants.ContainsKey(participant.Key);
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine(ex.Message);
            }

            // A selected contact gets "contact-container contact-container-selected". An
            // unselected one gets "contact-container" with a trailing space.
            return "contact-container " + (isSelected ? "contact-container-selected" : "");
        }

        void HandleGuestTextChanged()
        {
            _notification.Reset();
        }

        /// <summary>
        /// When the search text is Changed, set the ViewModel's SearchTerm. This allows the page
        /// to handle the "pagination" of the search within the view model and keep the mechanisims
        /// simpler within the view.
        ///
        /// @see HandleSearchTextDebounceIntervalElapsed() as the handler.
        /// </summary>
        /// <param name="text"></param>
        void HandleSearchTextChanged(string text)
        {
            // Runs on every change of the field. The search itself waits for the debounce handler.
            contactsViewModel.SearchTerm = text;
        }

        /// <summary>
        /// If the Enter key is pressed within the search field, run the search after
        /// the DebounceInterval elapses, and if holding down the Enter key, ignore future
        /// keypresses within the interval.
        ///
        /// @see HandleSearchTextChanged() as the handler.
        /// </summary>
        /// <param name="debouncedText"></param>
        void HandleSearchTextDebounceIntervalElapsed(string debouncedText)
        {
            // Runs the view model's search command once typing has paused for the debounce
            // interval.
            contactsViewModel.SearchCommand.Execute(null);
        }

        private void OnEnterPressed(KeyboardEventArgs args)
        {
            // Checking both Code and Key catches the main Enter key, the keypad Enter key, and
            // layouts that report only the logical key.
            if (args.Code == "Enter" || args.Code == "NumpadEnter" || args.Key == "Enter")
            {
                AddEmailOrSmsParticipant();
            }
        }

        /// <summary>
        /// Returns true when there is nothing to add, or when the guest was added. It returns false
        /// when the text can't be turned into a participant or its key is already in the selection.
        /// For example, entering a phone number that is already present makes TryAdd fail, sets
        /// PhoneNumberAlreadyAdded and returns false. Passing showError as false suppresses the
        /// alert but not the false result.
        /// </summary>
        public bool AddEmailOrSmsParticipant(bool showError = true)
        {
            string? error = null;

            // Blank text, or a meeting that doesn't allow guests, skips the whole block, so the
            // method returns true and leaves the text untouched.
            if (!string.IsNullOrWhiteSpace(_participantText) && createMeetingViewModel.MeetingParameters.AllowGuests)
            {
                var participant = createMeetingViewModel.CreateEmailOrSmsParticipant(_participantText);
                if (participant != null)
                {
                    // TryAdd keeps the first participant stored under a key and reports duplicates
                    // instead of throwing.
                    if (_meetingParticipants.TryAdd(participant.Key, participant))
                    {
                        // The text is cleared only on success, so rejected input stays in the
                        // field for the user to correct.
                        _participantText = string.Empty;
                    }
                    else
                    {
                        // A duplicate email participant gets the email message. Any other
                        // duplicate gets the phone number message.
                        error = participant is EmailParticipantDM ?
                            Strings.EmailAlreadyAdded : Strings.PhoneNumberAlreadyAdded;
                    }
                }
                else
                {
                    error = Strings.InvalidEmailOrPhone;
                }

                if (!String.IsNullOrEmpty(error) && showError)
                {
                    // A fresh helper replaces the old one, so the alert shows only the latest
                    // error.
                    _notification = new AlertNotificationHelper
                    {
                        Visible = true,
                        Severity = Severity.Error,
                        Text = error
                    };
                }
            }

            return error == null;
        }

        /// <summary>
        /// Removes the participant by key from the working selection only. The view model sees the
        /// change when the selection is next written back.
        /// </summary>
        private void ParticipantChipOnClose(MeetingParticipantDM participant)
        {
            _meetingParticipants.Remove(participant.Key);
            StateHasChanged();
        }

        /// <summary>
        /// The order matters here. Pending guest text must be accepted first, or the drawer stays
        /// open showing the error and nothing is saved. The selection is then written back before
        /// the optional meeting update reads it, and the drawer closes only after that update has
        /// been awaited.
        /// </summary>
        private async void ConfirmClicked()
        {
            if (AddEmailOrSmsParticipant())
            {
                createMeetingViewModel.SetMeetingParticipants(_meetingParticipants);
                if (UpdateMeetingOnConfirm && createMeetingViewModel.CurrentMeeting != null)
                {
                    await createMeetingViewModel.AddParticipantsToMeetingCommand.ExecuteAsync(null);
                }
                drawerManager.CloseMeetingParticipantSelectorDrawer();
            }
        }

        /// <summary>
        /// Unlike Confirm, this ignores whether the pending text was accepted. It always writes the
        /// current dictionary back, so rejected text is simply not included.
        /// </summary>
        public void ParticipantSelectorClosed()
        {
            AddEmailOrSmsParticipant();
            createMeetingViewModel.SetMeetingParticipants(_meetingParticipants);
        }

        /// <summary>
        /// Copies the current meeting's join URL and reports the result in a snackbar. Only a
        /// JSException counts as a failed copy; any other exception is not caught here.
        /// </summary>
        private async Task CopyMeetingLink()
        {
            if (createMeetingViewModel.CurrentMeeting != null)
            {
                bool copySuccessful = false;
                try
                {
                    await clipboardViewModel.SetTextAsync(createMeetingViewModel.CurrentMeeting.JoinUrl);
                    copySuccessful = true;
                }
                catch (JSException ex)
                {
                    Console.WriteLine(ex.ToString());
                }

                if (copySuccessful)
                {
                    snackbar.Add(Strings.LinkCopied, Severity.Normal, config =>
                    {
                        // This sets the position on the snackbar service's shared configuration,
                        // not on this one message, so it also applies to snackbars shown later.
                        snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                        config.HideTransitionDuration = 3;
                        config.Icon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 1H4c-1.1 0-2 .9-2 2v14h2V3h12V1zm3 4H8c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h11c1.1 0 2-.9 2-2V7c0-1.1-.9-2-2-2zm0 16H8V7h11v14z\"/>";
                    });
                }
                else
                {
                    snackbar.Add(Strings.CopyFailed, Severity.Error, config =>
                    {
                        snackbar.Configuration.PositionClass = Defaults.Classes.Position.TopCenter;
                        config.HideTransitionDuration = 3;
                        // The failure message is shown without an icon. The success message above
                        // supplies its own icon markup.
                        config.HideIcon = true;
                    });
                }
            }
        }
    }
}
