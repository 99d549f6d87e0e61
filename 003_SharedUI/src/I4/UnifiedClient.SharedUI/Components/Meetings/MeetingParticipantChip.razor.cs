/*
 * Shows one meeting participant as a removable chip, choosing how to render it by the
 * participant's runtime type. User participants reuse ContactChip with their contact. Email and
 * SMS participants get a MudChip with an icon, the address or number, and a close button. Any
 * other participant type renders nothing. Every close path ends in OnCloseBtnClicked, which hands
 * the whole participant to the parent's OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Components.Contacts;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.SharedUI.Components.Meetings
{
    public class MeetingParticipantChip : NowComponent
    {

        /// <summary>
        /// Get contact.
        /// </summary>
        [Parameter, EditorRequired]
        public required MeetingParticipantDM Participant { get; init; }

        /// <summary>
        /// Each cast yields null when the participant is of another type. BuildRenderTree tests
        /// them in the order user, email, SMS and uses the first that matches.
        /// </summary>
        UserParticipantDM? UserParticipant => Participant as UserParticipantDM;
        EmailParticipantDM? EmailParticipant => Participant as EmailParticipantDM;
        SmsParticipantDM? SmsParticipant => Participant as SmsParticipantDM;

        /// <summary>
        /// Get delete button click behavior from parent.
        /// </summary>
        [Parameter]
        public Action<MeetingParticipantDM>? OnClose { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (UserParticipant != null)
            {
                builder.OpenComponent<ContactChip>(0);
                builder.AddComponentParameter(1, "ContactDm", UserParticipant.Contact);
                // ContactChip's close callback supplies a contact and a flag. Both are ignored,
                // because the parent is given the participant rather than the contact.
                builder.AddComponentParameter(2, "OnClose", (Func<ContactDM, bool, Task>)OnContactCloseBtnClicked);
                builder.CloseComponent();
            }
            else if (EmailParticipant != null)
            {
                RenderChip(builder, Icons.Material.Filled.Email, EmailParticipant.Email);
            }
            else if (SmsParticipant != null)
            {
                RenderChip(builder, Icons.Material.Filled.Phone, SmsParticipant.PhoneNumber);
            }
        }

        private void RenderChip(RenderTreeBuilder builder, string icon, string text)
        {
            // Sequence numbers start at 10, so this branch's chip never shares a position with the
            // ContactChip emitted at 0.
            builder.OpenComponent<MudChip<string>>(10);
            builder.AddComponentParameter(11, "Variant", (Variant?)Variant.Outlined);
            builder.AddComponentParameter(12, "Class", "mx-0 my-1");
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(chip =>
            {
                chip.OpenComponent<MudIcon>(0);
                chip.AddComponentParameter(1, "Icon", icon);
                chip.CloseComponent();

                chip.OpenComponent<MudText>(2);
                chip.AddComponentParameter(3, "Typo", Typo.body2);
                chip.AddComponentParameter(4, "Class", "pa-2 text-truncate");
                chip.AddComponentParameter(5, "ChildContent", (RenderFragment)(label => label.AddContent(0, text)));
                chip.CloseComponent();

                chip.OpenComponent<MudIconButton>(6);
                chip.AddComponentParameter(7, "Icon", Icons.Material.Filled.Close);
                chip.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCloseBtnClicked));
                chip.AddComponentParameter(9, "Size", Size.Small);
                chip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            this.InitializeTracking("meetings", "participant", "chip");
        }

        private Task OnContactCloseBtnClicked(ContactDM contact, bool arg2)
        {
            OnCloseBtnClicked();
            return Task.CompletedTask;
        }

        /// <summary>
        /// OnClose is a plain Action rather than an EventCallback, so invoking it does not by
        /// itself re-render the parent. If no handler is set, the click does nothing.
        /// </summary>
        private void OnCloseBtnClicked()
        {
            OnClose?.Invoke(Participant);
        }
    }
}
