/*
 * Shows a dialog in which the user types a callee ID and adds that callee to the call through the
 * injected participant view model. The text field writes each change into calleeId. The Add
 * button's disabled state is recomputed on every render by asking the view model's command whether
 * it can run with that ID. Submit runs the command with the same ID and then closes the dialog
 * with an Ok(true) result, while Cancel closes it as cancelled.
 */
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels.Call;
using Selrodex.UnifiedClient.ViewModels.Models.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components.Call.Shared;

public class AddParticipantDialog : NowComponent, IDisposable
{
    /// <inheritdoc/>
    [Inject] private IAddParticipantViewModel addParticipantViewModel { get; set; } = null!;

    /// <summary>
    /// Cascades MudDialogInstance to the drawer.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Starts empty, so on the first render the Add button's state is whatever CanExecute returns
    /// for an empty ID.
    /// </summary>
    private string calleeId = string.Empty;

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudDialog>(0);
        __builder.AddComponentParameter(1, "id", BuildId(""));
        __builder.AddAttribute(2, "DialogContent", (RenderFragment)(__builder2 =>
        {
   __builder2.OpenComponent<MudTextField<string>>(3);
   __builder2.AddComponentParameter(4, "id", BuildId("calleeId"));
   __builder2.AddComponentParameter(5, "Label", Strings.CalleeACSUserID);
   __builder2.AddComponentParameter(6, "Margin", Margin.Dense);
   __builder2.AddComponentParameter(7, "Value", calleeId);
   // The callback is created with this component as receiver, so Blazor re-renders it after each
   // change, which re-evaluates the Add button's Disabled value.
   __builder2.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, __value => calleeId = __value));
   __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(9, "DialogActions", (RenderFragment)(__builder2 =>
        {
   __builder2.OpenComponent<MudButton>(10);
   __builder2.AddComponentParameter(11, "id", BuildId("cancelBtn"));
   __builder2.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
   __builder2.AddAttribute(13, "ChildContent", (RenderFragment)(__builder3 =>
   {
       __builder3.AddContent(14, Strings.Cancel);
   }
   ));
   __builder2.CloseComponent();
   __builder2.AddMarkupContent(15, "\r\n        ");
   __builder2.OpenComponent<MudButton>(16);
   __builder2.AddComponentParameter(17, "id", BuildId("addBtn"));
   __builder2.AddComponentParameter(18, "Color", Color.Primary);
   __builder2.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
   __builder2.AddComponentParameter(20, "Disabled", !CanAddParticipant());
   __builder2.AddAttribute(21, "ChildContent", (RenderFragment)(__builder3 =>
   {
       __builder3.AddContent(22, Strings.AddParticipant);
   }
   ));
   __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        InitializeTracking("call", "shared", "addParticipantDialog");
        SetBindingContext(addParticipantViewModel);
    }

    /// <inheritdoc/>
    public new void Dispose()
    {
        // Because this class re-declares IDisposable, IDisposable.Dispose maps to this new method,
        // which only forwards to the base cleanup.
        base.Dispose();
    }

    void Submit()
    {
        AddParticipant();
        // Closes right after Execute returns and checks no outcome of the command, so Submit
        // always hands the caller Ok(true).
        MudDialog?.Close(DialogResult.Ok(true));
    }

    void Cancel() => MudDialog?.Cancel();

    private void AddParticipant()
    {
        addParticipantViewModel.AddParticipantCommand.Execute(new AddParticipantParameters(calleeId));
    }

    private bool CanAddParticipant()
    {
        // Builds its parameters from the current calleeId exactly as AddParticipant does, so the
        // check and the action see the same input.
        return addParticipantViewModel.AddParticipantCommand.CanExecute(new AddParticipantParameters(calleeId));
    }
}
