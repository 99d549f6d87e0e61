/*
 * Renders a drawer with a back-arrow button that hosts a meeting participant selector and lets the
 * user switch between picking contacts and adding guests. The parent controls the open state
 * through DrawerOpen. Each open or close reported by the inner drawer first resets guest mode or
 * notifies the selector, then runs the parent's callback. Guest mode is held in
 * _meetingIsAddingGuests but only counts when the injected view model's meeting parameters allow
 * guests. The title, the button label and the selector's IsAddingGuests parameter all read that
 * state.
 */
using System;
using System.Threading.Tasks;
using Selrodex.UnifiedClient.Resources;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings
{
    public class MeetingParticipantSelectorDrawer : NowComponent, IDisposable
    {
        [Parameter, EditorRequired] 
        public bool DrawerOpen { get; set; }
        [Parameter, EditorRequired] 
        public EventCallback CurrentDrawerValueChanged { get ; set ; }
        [Parameter, EditorRequired]
        public bool UpdateMeetingOnConfirm { get; set; }

        /// <summary>
        /// Set by the reference capture when the selector renders, so it stays null until the
        /// drawer has first been rendered open; every use checks it first.
        /// </summary>
        private MeetingParticipantSelector _meetingParticipantSelector;
        /// <summary>
        /// Reset to false whenever the drawer reports opening, so each opening starts in contacts
        /// mode.
        /// </summary>
        private bool _meetingIsAddingGuests;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Shared.Drawer>(0);
            builder.AddComponentParameter(1, "DrawerOpen", DrawerOpen);
            builder.AddComponentParameter(2, "CurrentDrawerValueChanged", EventCallback.Factory.Create<bool>(this, OnDrawerValueChanged));
            builder.AddComponentParameter(3, "CloseButtonIcon", Icons.Material.Filled.ArrowBack);
            builder.AddComponentParameter(4, "Title", _titleText);
            builder.AddAttribute(5, "AdditionalContent", (RenderFragment)BuildAdditionalContent);
            builder.AddAttribute(6, "Child", (RenderFragment)BuildChild);
            builder.CloseComponent();
        }

        private void BuildAdditionalContent(RenderTreeBuilder builder)
        {
            if (viewModel.MeetingParameters.AllowGuests)
            {
                builder.OpenComponent<MudButton>(0);
                builder.AddComponentParameter(1, "StartIcon", Icons.Material.Filled.Add);
                builder.AddComponentParameter(2, "Class", "mr-4");
                builder.AddComponentParameter(3, "Color", Color.Info);
                builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnContactGuestButtonClicked));
                // The label names the mode a click switches to: while adding guests it reads
                // Contacts, otherwise Guests.
                builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(0, _meetingIsAddingGuests ? Strings.Contacts : Strings.Guests)));
                builder.CloseComponent();
            }
        }

        private void BuildChild(RenderTreeBuilder builder)
        {
            // The selector is only in the render tree while the drawer is open, so closing the
            // drawer removes it.
            if (DrawerOpen)
            {
                builder.OpenComponent<MeetingParticipantSelector>(0);
                builder.AddComponentParameter(1, "IsAddingGuests", _meetingCanAddGuests);
                builder.AddComponentParameter(2, "UpdateMeetingOnConfirm", UpdateMeetingOnConfirm);
                builder.AddComponentReferenceCapture(3, reference => _meetingParticipantSelector = (MeetingParticipantSelector)reference);
                builder.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            InitializeTracking("meetings", new[] { "participant", "selectorDrawer" });
            SetBindingContext(viewModel);
        }

        public void Dispose()
        {
            base.Dispose();
        }

        [Inject]
        private ViewModels.ICreateOrUpdateMeetingViewModel viewModel { get; set; }

        /// <summary>
        /// Guest mode counts only when the meeting allows guests; for example, AllowGuests false
        /// with _meetingIsAddingGuests true yields false.
        /// </summary>
        private bool _meetingCanAddGuests => viewModel.MeetingParameters.AllowGuests && _meetingIsAddingGuests;

        private string _titleText
        {
            get
            {
                // With no current meeting the title follows the mode (AddGuests or AddContacts);
                // with an existing meeting it is ShareInvite regardless of mode.
                if (viewModel.CurrentMeeting is null)
                    return _meetingCanAddGuests ? Strings.AddGuests : Strings.AddContacts;
                return Strings.ShareInvite;
            }
        }

        private void OnContactGuestButtonClicked()
        {
            // Leaving guest mode first calls AddEmailOrSmsParticipant(false) on the rendered
            // selector; entering guest mode only flips the flag.
            if (_meetingIsAddingGuests && _meetingParticipantSelector is not null)
            {
                _meetingParticipantSelector.AddEmailOrSmsParticipant(false);
            }

            _meetingIsAddingGuests = !_meetingIsAddingGuests;
        }

        private async Task OnDrawerValueChanged(bool drawerOpen)
        {
            if (drawerOpen is true)
            {
                _meetingIsAddingGuests = false;
            }
            else
            {
                // On close, the selector is told before the parent's callback runs.
                if( _meetingParticipantSelector is not null)
                    _meetingParticipantSelector.ParticipantSelectorClosed();
            }
            
            // The callback is invoked without a value, so the open state reported by the drawer is
            // not passed on to the parent.
            await CurrentDrawerValueChanged.InvokeAsync();
        }
    }
}
