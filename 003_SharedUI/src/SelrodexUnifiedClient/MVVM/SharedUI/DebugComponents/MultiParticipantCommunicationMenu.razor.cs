/*
 * Shows a MudBlazor menu item that opens the multi-participant communication dialog. The item's
 * content is the MultiParticipantCommunicationContent component, and clicking it opens
 * MultiParticipantCommunicationDialog. On initialization the component starts tracking and binds
 * to the injected view model. At each render, the item is disabled unless that view model's
 * StartCallCommand can execute with either argument value.
 */
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels.DebugViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents
{
    public class MultiParticipantCommunicationMenuItem : NowComponent, IDisposable
    {
        [Inject] private IDialogService Dialog { get; set; } = default!;
        [Inject] private IMultiParticipantCommunicationViewModel multiParticipantCommunicationViewModel { get; set; } = default!;

        /// <summary>
        /// The sequence numbers 0 to 5 are fixed literals, so Blazor's diffing can match the same
        /// frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudMenuItem>(0);
            builder.AddAttribute(1, "id", BuildId("menuBtn"));
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMultiParticipantCommunicationDialog));
            // This is evaluated on each render, so the enabled state follows the command only when
            // a re-render happens.
            builder.AddAttribute(3, "Disabled", !CanStartNewGroupCall());
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<MultiParticipantCommunicationContent>(5);
                childBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("debugComponents", "multiParticipantMenu");
            SetBindingContext(multiParticipantCommunicationViewModel);
        }

        public new void Dispose()
        {
            base.Dispose();
        }

        private void ShowMultiParticipantCommunicationDialog()
        {
            // The title is empty, and BackdropClick set to false keeps a click outside the dialog
            // from closing it.
            Dialog.Show<MultiParticipantCommunicationDialog>(string.Empty, new DialogOptions { BackdropClick = false });
        }

        private bool CanStartNewGroupCall()
        {
            // The item is enabled when either parameter value is accepted, and disabled only when
            // both false and true are refused.
            return multiParticipantCommunicationViewModel.StartCallCommand.CanExecute(false) || multiParticipantCommunicationViewModel.StartCallCommand.CanExecute(true);
        }
    }
}
