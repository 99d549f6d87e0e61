/*
 * Renders Start and Stop spotlight buttons for one remote participant, whose user id arrives as a
 * parameter from the participants list. Each click and each enabled check wraps the current id in
 * a new RemoteSpotlightParameters and passes it to the spotlight view model's remote commands.
 */
using System;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class CallRemoteSpotlightControls : NowComponent, IDisposable
{
    [Inject]
    ICallSpotlightViewModel callSpotlightViewModel { get; set; } = null!;

    [Parameter]
    public string RemoteParticipantUserId { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", Variant.Filled);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartRemoteSpotlight));
        // Both buttons take Disabled from the start command's CanExecute for this participant,
        // evaluated during the build.
        builder.AddComponentParameter(3, "Disabled", !CanRemoteSpotlight());
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(5, "Start Spotlight");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "Variant", Variant.Filled);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopRemoteSpotlight));
        builder.AddComponentParameter(10, "Disabled", !CanRemoteSpotlight());
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(12, "Stop Spotlight");
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("debugComponents", "callRemoteSpotlightControls");
        SetBindingContext(callSpotlightViewModel);
    }

    /// <summary>
    /// Hides the base Dispose; the re-listed IDisposable routes interface disposal here, which
    /// forwards to the base.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    private void StartRemoteSpotlight()
    {
        // Execute is called without a CanExecute check of its own; the id is read at click time,
        // so a changed parameter applies from then on.
        callSpotlightViewModel.StartRemoteSpotlightCommand.Execute(new RemoteSpotlightParameters(RemoteParticipantUserId));
    }

    private void StopRemoteSpotlight()
    {
        callSpotlightViewModel.StopRemoteSpotlightCommand.Execute(new RemoteSpotlightParameters(RemoteParticipantUserId));
    }

    private bool CanRemoteSpotlight()
    {
        return callSpotlightViewModel.StartRemoteSpotlightCommand.CanExecute(new RemoteSpotlightParameters(RemoteParticipantUserId));
    }
}
