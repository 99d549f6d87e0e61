/*
 * Renders an action bar for the contacts in Contacts: a heading, then a row of buttons for
 * calling, chatting and, when TeamsAdHocCallingEnabled is set, calling or adding participants by
 * ExternalId. IsCallActive decides whether the call buttons add the contacts to the current call
 * or start something new. Each button's Disabled value comes from the matching view model
 * command's CanExecute, and its click handler builds the same parameters from Contacts and calls
 * Execute; the plain call button is the exception and opens a drawer instead. Results come back
 * through CommandCompletedEvent, which is subscribed after the first render and removed in
 * Dispose, and the handler then closes the contacts drawer and opens chat or shows an error.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.Utility.Extensions;
using Selrodex.UnifiedClient.ViewModels.Models.Chat;

namespace Selrodex.UnifiedClient.SharedUI.Components.Contacts
{
    /// <summary>
    /// Reacts to view model command results through HandleCommandCompletedEvent, so it implements
    /// IDisposable to detach that handler when the component goes away.
    /// </summary>
    public class ContactsActionBar : NowComponent, IDisposable
    {
        /// <summary>
        /// Gets a list of the contacts to take the actions on, for one to one actions this will just be in the form 
        /// () parameter of 1, where as for things like combined actions of start call and chat, the list of parameters 
        /// will be used 
        /// </summary>
        [Parameter]
        public List<ContactDM> Contacts { get; set; } = new List<ContactDM>();
        /// <summary>
        /// Each sequence number marks a fixed position in the tree, which Blazor uses to diff
        /// renders, so they must stay unique and must not be renumbered casually. The two
        /// IsCallActive branches use separate ranges (10–19 and 20–29), so flipping the flag swaps
        /// one button for the other instead of patching it in place.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudText>(0);
            __builder.AddComponentParameter(1, "Align", (object)Align.Center);
            __builder.AddComponentParameter(2, "Typo", (object)Typo.subtitle1);
            __builder.AddComponentParameter(3, "Class", (object)"py-2");
            __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(5, Strings.SelectAnAction);
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(6, "\r\n");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "id", BuildId(""));
            __builder.AddAttribute(9, "class", "d-flex justify-center gap-2 pb-4 align-center");
            // Both branches show the same Call label, but with an active call the button adds the
            // contacts to it, while without one it opens the knowledge action drawer through
            // ChooseCallCollection.
            if (contactsActionViewModel.IsCallActive)
            {
                __builder.OpenComponent<MudButton>(10);
                __builder.AddComponentParameter(11, "id", (object)BuildId("addParticipant"));
                __builder.AddComponentParameter(12, "Size", (object)Size.Medium);
                __builder.AddComponentParameter(13, "Color", (object)Color.Primary);
                __builder.AddComponentParameter(14, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 15.5c-1.25 0-2.45-.2-3.57-.57-.35-.11-.74-.03-1.02.24l-2.2 2.2c-2.83-1.44-5.15-3.75-6.59-6.59l2.2-2.21c.28-.26.36-.65.25-1C8.7 6.45 8.5 5.25 8.5 4c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1 0 9.39 7.61 17 17 17 .55 0 1-.45 1-1v-3.5c0-.55-.45-1-1-1zM21 6h-3V3h-2v3h-3v2h3v3h2V8h3z\"/>");
                __builder.AddComponentParameter(15, "Variant", (object)Variant.Outlined);
                // Disabled is the negation of CanExecute, evaluated only while rendering, so it
                // reflects the command state as of the last render of this component.
                __builder.AddComponentParameter(16, "Disabled", (object)!(CanAddParticipant()));
                // AddParticipant is synchronous, so it is wrapped as an Action. An EventCallback
                // created with this as receiver re-renders the component after the handler runs.
                __builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Action(AddParticipant)));
                __builder.AddAttribute(18, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(19, Strings.Call);
                }
                ));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<MudButton>(20);
                __builder.AddComponentParameter(21, "id", (object)BuildId("chooseCallCollection"));
                __builder.AddComponentParameter(22, "Size", (object)Size.Medium);
                __builder.AddComponentParameter(23, "Color", (object)Color.Primary);
                __builder.AddComponentParameter(24, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6.62 10.79c1.44 2.83 3.76 5.14 6.59 6.59l2.2-2.2c.27-.27.67-.36 1.02-.24 1.12.37 2.33.57 3.57.57.55 0 1 .45 1 1V20c0 .55-.45 1-1 1-9.39 0-17-7.61-17-17 0-.55.45-1 1-1h3.5c.55 0 1 .45 1 1 0 1.25.2 2.45.57 3.57.11.35.03.74-.25 1.02l-2.2 2.2z\"/>");
                __builder.AddComponentParameter(25, "Variant", (object)Variant.Outlined);
                __builder.AddComponentParameter(26, "Disabled", (object)!(CanChooseCallCollection()));
                // ChooseCallCollection is async, so it is passed as a Func<Task>, and the callback
                // awaits both drawer calls before the component re-renders.
                __builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Func<System.Threading.Tasks.Task>(ChooseCallCollection)));
                __builder.AddAttribute(28, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(29, Strings.Call);
                }
                ));
                __builder.CloseComponent();
            }
            // HideChatAction defaults to false, so the chat button shows unless the parent sets
            // the parameter.
            if (!HideChatAction)
            {
                __builder.OpenComponent<MudButton>(30);
                __builder.AddComponentParameter(31, "id", (object)BuildId("startChat"));
                __builder.AddComponentParameter(32, "Size", (object)Size.Medium);
                __builder.AddComponentParameter(33, "Color", (object)Color.Primary);
                __builder.AddComponentParameter(34, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 2H4c-1.1 0-1.99.9-1.99 2L2 22l4-4h14c1.1 0 2-.9 2-2V4c0-1.1-.9-2-2-2zM6 9h12v2H6V9zm8 5H6v-2h8v2zm4-6H6V6h12v2z\"/>");
                __builder.AddComponentParameter(35, "Variant", (object)Variant.Outlined);
                __builder.AddComponentParameter(36, "Disabled", (object)!(CanStartChat()));
                __builder.AddComponentParameter(37, "OnClick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Action(StartChat)));
                __builder.AddAttribute(38, "ChildContent", (RenderFragment)((__builder2) =>
                {
                    __builder2.AddContent(39, Strings.Chat);
                }
                ));
                __builder.CloseComponent();
            }
            // The flag is also ANDed into CanAddTeamsParticipant and CanStartTeamsCall, so these
            // buttons stay disabled if the flag is false at the moment their state is computed.
            if (contactsActionViewModel.TeamsAdHocCallingEnabled)
            {
                if (contactsActionViewModel.IsCallActive)
                {
                    // The badge gets the same Disabled value as the button it wraps, so both show
                    // the same state.
                    __builder.OpenComponent<TeamsIconBadge>(40);
                    __builder.AddComponentParameter(41, "Height", (object)"16px");
                    __builder.AddComponentParameter(42, "Width", (object)"16px");
                    __builder.AddComponentParameter(43, "Disabled", (object)!(CanAddTeamsParticipant()));
                    __builder.AddAttribute(44, "ChildContent", (RenderFragment)((__builder2) =>
                    {
                        __builder2.OpenComponent<MudButton>(45);
                        __builder2.AddComponentParameter(46, "id", (object)BuildId("addTeamsParticipant"));
                        __builder2.AddComponentParameter(47, "Size", (object)Size.Medium);
                        __builder2.AddComponentParameter(48, "Color", (object)Color.Primary);
                        __builder2.AddComponentParameter(49, "StartIcon", (object)"<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 15.5c-1.25 0-2.45-.2-3.57-.57-.35-.11-.74-.03-1.02.24l-2.2 2.2c-2.83-1.44-5.15-3.75-6.59-6.59l2.2-2.21c.28-.26.36-.65.25-1C8.7 6.45 8.5 5.25 8.5 4c0-.55-.45-1-1-1H4c-.55 0-1 .45-1 1 0 9.39 7.61 17 17 17 .55 0 1-.45 1-1v-3.5c0-.55-.45-1-1-1zM21 6h-3V3h-2v3h-3v2h3v3h2V8h3z\"/>");
                        __builder2.AddComponentParameter(50, "Variant", (object)Variant.Outlined);
                        __builder2.AddComponentParameter(51, "Disabled", (object)!(CanAddTeamsParticipant()));
                        __builder2.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Action(AddTeamsParticipant)));
                        __builder2.AddAttribute(53, "ChildContent", (RenderFragment)((__builder3) =>
                        {
                            __builder3.AddContent(54, Strings.Call);
                        }
                        ));
                        __builder2.CloseComponent();
                    }
                    ));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.OpenComponent<MudButton>(55);
                    __builder.AddComponentParameter(56, "id", (object)BuildId("startTeamsCall"));
                    __builder.AddComponentParameter(57, "Color", (object)Color.Primary);
                    __builder.AddComponentParameter(58, "Variant", (object)Variant.Outlined);
                    __builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Action(StartTeamsCall)));
                    __builder.AddComponentParameter(60, "Disabled", (object)!(CanStartTeamsCall()));
                    __builder.AddAttribute(61, "ChildContent", (RenderFragment)((__builder2) =>
                    {
                        __builder2.OpenElement(62, "span");
                        __builder2.OpenComponent<MudImage>(63);
                        __builder2.AddComponentParameter(64, "Src", (object)"_content/Selrodex.UnifiedClient.SharedUI/images/MicrosoftTeams.png");
                        __builder2.AddComponentParameter(65, "Width", (object)((int?)24));
                        __builder2.AddComponentParameter(66, "Height", (object)((int?)24));
                        // The image style follows CanStartTeamsCall: an empty style when the call
                        // is allowed and half opacity otherwise. It agrees with the Disabled value
                        // above because both are computed in the same render.
                        __builder2.AddComponentParameter(67, "Style", (object)(CanStartTeamsCall() ? "" : "opacity:0.5"));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(68, "\r\n                    ");
                        __builder2.AddContent(69, Strings.Call);
                        __builder2.CloseElement();
                    }
                    ));
                    __builder.CloseComponent();
                }
            }
            __builder.CloseElement();
        }

        [Parameter]
        public bool HideChatAction { get; set; }
        [Inject]
        private ISnackbar snackbar { get; set; }
        [Inject]
        private NavigationManager navigationManager { get; set; }
        [Inject]
        private IDrawerManager drawerManager { get; set; }
        [Inject]
        private IContactsActionViewModel contactsActionViewModel { get; set; }


        /// <summary>
        /// Called when the component is initialized.
        /// </summary>
        protected override void OnInitialized()
        {
            InitializeTracking("contacts", new[] { "actionBar" });

            SetBindingContext(contactsActionViewModel);

            base.StartProcessingBreakpointChanges();
        }

        /// <summary>
        /// Disposes of the component and cleans up any resources.
        /// </summary>
        public void Dispose()
        {
            // Removing a handler that was never added is a no-op in C#, so this is harmless if the
            // component is disposed before its first render.
            contactsActionViewModel.CommandCompletedEvent -= HandleCommandCompletedEvent;
            base.Dispose();
        }

        /// <summary>
        /// Called after the component has been rendered.
        /// </summary>
        /// <param name="firstRender">True if this is the first time the component has been rendered.</param>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Subscribing only when firstRender is true attaches the handler once. Subscribing
                // on every render would add another copy each time, and the handler would then run
                // several times per event.
                contactsActionViewModel.CommandCompletedEvent += HandleCommandCompletedEvent;
            }
        }

        /// <summary>
        /// Handles the command completed event for a contact action.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event arguments containing information about the completed action.</param>
        public void HandleCommandCompletedEvent(object? sender, ContactActionEventArgs e)
        {
            // The contacts drawer is closed for every completed action, including actions not
            // matched below.
            drawerManager.CloseContactsDrawer();
            // On mobile, NewChat opens the chat drawer for e.ChatThreadId. Otherwise it navigates
            // to /chat unless already there, and the thread id is not used.
            if (e.Action == ContactSelectorAction.NewChat)
            {
                if (LayoutViewModel.IsMobile)
                {
                    drawerManager.OpenChatDrawer(e.ChatThreadId);
                }
                else
                {
                    if (!navigationManager.IsOnBasePage("/chat"))
                    {
                        // NavigateTo with forceLoad false and replace false does client-side
                        // navigation and adds a history entry.
                        navigationManager.NavigateTo("/chat", false, false);
                    }
                }
            }
            else if (e.Action == ContactSelectorAction.AddParticipantToMeetingFailed)
            {
                snackbar.Add(Strings.FailedToAddParticipants, Severity.Error, config =>
                {
                    // This writes to the snackbar service's own Configuration, not to this
                    // message's config. The top-center position therefore also applies to later
                    // snackbars from the same service.
                    snackbar.Configuration.PositionClass = "mud-snackbar-location-top-center";
                    // HideTransitionDuration is the only per-message setting changed here.
                    config.HideTransitionDuration = 3;
                });
            }
        }

        /// <summary>
        /// Unlike the other checks, this passes the whole ContactDM list to
        /// AddContactParticipantParameters instead of mapping it to identifiers.
        /// </summary>
        private bool CanAddParticipant()
        {
            AddContactParticipantParameters parameters = new(Contacts);
            return contactsActionViewModel.AddParticipantCommand.CanExecute(parameters);
        }

        private bool CanAddTeamsParticipant()
        {
            // For example, contacts with ExternalId "x1" and "x2" give ["x1", "x2"]. An empty
            // Contacts gives an empty list, and CanExecute decides what that means.
            List<string> externalIdsForTeamsParticipant = Contacts.Select(contact => contact.ExternalId).ToList();
            AddParticipantParameters parameters = new(externalIdsForTeamsParticipant);
            // The && short-circuits, so AddTeamsParticipantCommand.CanExecute is not called while
            // the flag is false.
            return contactsActionViewModel.TeamsAdHocCallingEnabled && contactsActionViewModel.AddTeamsParticipantCommand.CanExecute(parameters);
        }

        private bool CanStartCall()
        {
            // For example, contacts with AcsId "a1" and "b2" give StartCallParameters(["a1",
            // "b2"], false). This is the same shape that StartCall sends.
            List<string> acsIds = Contacts.Select(contact => contact.AcsId).ToList();
            StartCallParameters parameters = new(acsIds, false);
            return contactsActionViewModel.StartCallCommand.CanExecute(parameters);
        }

        private bool CanStartChat()
        {
            List<string> acsIds = Contacts.Select(contact => contact.AcsId).ToList();
            // The chat parameters carry the AcsIds and string.Empty as the second value, and
            // StartChat sends that same pair. This keeps the enabled state consistent with what a
            // click executes.
            StartChatParameters parameters = new(acsIds, string.Empty);
            return contactsActionViewModel.StartChatCommand.CanExecute(parameters);
        }

        /// <summary>
        /// This checks the same StartCallCommand as CanStartCall, but with ExternalIds instead of
        /// AcsIds, and only when TeamsAdHocCallingEnabled is true.
        /// </summary>
        private bool CanStartTeamsCall()
        {
            List<string> externalIdsForTeamsCall = Contacts.Select(contact => contact.ExternalId).ToList();
            StartCallParameters parameters = new(externalIdsForTeamsCall, false);
            return contactsActionViewModel.TeamsAdHocCallingEnabled && contactsActionViewModel.StartCallCommand.CanExecute(parameters);
        }


        /// <summary>
        /// Execute gets a freshly built parameter object shaped exactly like the one in
        /// CanAddParticipant. If the two drift apart, the button could be enabled for input that
        /// Execute handles differently.
        /// </summary>
        private void AddParticipant()
        {
            AddContactParticipantParameters parameters = new(Contacts);
            contactsActionViewModel.AddParticipantCommand.Execute(parameters);
        }

        private void AddTeamsParticipant()
        {
            // This mirrors CanAddTeamsParticipant, mapping Contacts to ExternalIds for
            // AddTeamsParticipantCommand.
            List<string> externalIdsForTeamsParticipant = Contacts.Select(contact => contact.ExternalId).ToList();
            AddParticipantParameters parameters = new(externalIdsForTeamsParticipant);
            contactsActionViewModel.AddTeamsParticipantCommand.Execute(parameters);
        }

        private void StartCall()
        {
            List<string> acsIds = Contacts.Select(contact => contact.AcsId).ToList();
            StartCallParameters parameters = new(acsIds, false);
            contactsActionViewModel.StartCallCommand.Execute(parameters);
        }

        private void StartChat()
        {
            // The contact list is rebuilt at click time, so it reflects Contacts as it is then,
            // not as it was at the last render.
            List<string> acsIds = Contacts.Select(contact => contact.AcsId).ToList();
            StartChatParameters parameters = new(acsIds, string.Empty);
            contactsActionViewModel.StartChatCommand.Execute(parameters);
        }

        private void StartTeamsCall()
        {
            List<string> externalIdsForTeamsCall = Contacts.Select(contact => contact.ExternalId).ToList();
            StartCallParameters parameters = new(externalIdsForTeamsCall, false);
            // This runs the same StartCallCommand as StartCall, and only the identifier list
            // differs: ExternalIds here, AcsIds there.
            contactsActionViewModel.StartCallCommand.Execute(parameters);
        }
        
        /// <summary>
        /// The call-collection button is enabled exactly when StartCallCommand accepts the
        /// contacts' AcsIds, even though clicking it opens a drawer rather than running that
        /// command.
        /// </summary>
        private bool CanChooseCallCollection()
        {
            return CanStartCall();
        }

        private async Task ChooseCallCollection()
        {
            // Copying into a new list gives the drawer its own snapshot. Changes to the Contacts
            // list or parameter while drawers close do not affect it.
            var selectedContacts = new List<ContactDM>(Contacts);
            // Open drawers are closed first and awaited, so the knowledge action drawer is opened
            // only after they are gone.
            await drawerManager.CloseOpenDrawersAsync();
            // The drawer opens for KnowledgeItemTypeDM.Call with the snapshotted contacts and
            // false as its final argument.
            await drawerManager.OpenKnowledgeActionDrawerWithSelectedContactsAsync(KnowledgeItemTypeDM.Call, selectedContacts, false);
        }
    }
}
