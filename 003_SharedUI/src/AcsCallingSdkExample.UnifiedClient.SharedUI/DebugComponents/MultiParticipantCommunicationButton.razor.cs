/*
 * Renders a single button whose content is the MultiParticipantCommunicationContent component.
 * Clicking the button opens MultiParticipantCommunicationDialog through the injected dialog
 * service. The button is enabled only when the view model's StartCallCommand can execute with
 * either true or false. OnInitialized registers tracking and binds the view model before the first
 * render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Selrodex.UnifiedClient.ViewModels.DebugViewModels;
using Selrodex.UnifiedClient.SharedUI.Components;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class MultiParticipantCommunicationButton : NowComponent, IDisposable
{
    [Inject] IDialogService Dialog { get; set; }
    [Inject] IMultiParticipantCommunicationViewModel multiParticipantCommunicationViewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "id", BuildId("showBtn"));
        builder.AddComponentParameter(2, "Class", "pr-10");
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowMultiParticipantCommunicationDialog));
        // CanOpenNewCommunicationDialog runs on every render, so the enabled state reflects the
        // command's state at the time of the latest render.
        builder.AddComponentParameter(4, "Disabled", !CanOpenNewCommunicationDialog());
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            // The button's content is a whole child component, not text, so that component renders
            // its own content inside the button.
            content.OpenComponent<MultiParticipantCommunicationContent>(0);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", new[] { "multiParticipantBtn" });
        SetBindingContext(multiParticipantCommunicationViewModel);
    }

    public new void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Passes an empty title. BackdropClick = false stops a click outside the dialog from closing
    /// it, so it can be dismissed only from within the dialog.
    /// </summary>
    private void ShowMultiParticipantCommunicationDialog()
    {
        Dialog.Show<MultiParticipantCommunicationDialog>(string.Empty, new DialogOptions() { BackdropClick = false });
    }

    /// <summary>
    /// Enabled if either variant of the start-call argument would be accepted. Example:
    /// CanExecute(true) false and CanExecute(false) true still enables the button.
    /// </summary>
    private bool CanOpenNewCommunicationDialog()
    {
        return multiParticipantCommunicationViewModel.StartCallCommand.CanExecute(true) ||
               multiParticipantCommunicationViewModel.StartCallCommand.CanExecute(false);
    }
}
