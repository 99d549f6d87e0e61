/*
 * Renders a debug panel that lists the call's spotlighted participants from the injected spotlight
 * view model and offers two buttons that run its local start and stop commands. The tree is built
 * by hand: a heading, a MudStack holding a title and a Collection of SpotlightedParticipant items,
 * a line break, then the two buttons. The buttons' enabled state comes from the start command's
 * CanExecute, read while the tree is built, so it holds until this component renders again.
 * OnInitialized hands the view model to the base class as binding context before the first render
 * reads it.
 */
using System;
using System.Windows.Input;
using Selrodex.UnifiedClient.SharedUI.Components;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels.Call;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.DebugComponents;

public class CallLocalSpotlightControls : NowComponent, IDisposable
{
    /// <summary>
    /// Filled by dependency injection before OnInitialized runs; null! only silences the nullable
    /// warning until then.
    /// </summary>
    [Inject]
    ICallSpotlightViewModel callSpotlightViewModel { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders; gaps
    /// such as 7, 26 and 39 are harmless, but reusing or reordering numbers within one builder
    /// would break that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h4>Local Spotlight Controls</h4>");

        builder.OpenComponent<MudStack>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<MudText>(3);
            stackBuilder.AddComponentParameter(4, "Typo", Typo.h6);
            stackBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(6, "Spotlighted Participants");
            }));
            stackBuilder.CloseComponent();

            stackBuilder.OpenComponent<Collection<SpotlightedParticipant>>(8);
            // Read from the view model on every render.
            stackBuilder.AddComponentParameter(9, "Items", callSpotlightViewModel.SpotlightedParticipants);
            stackBuilder.AddComponentParameter(10, "EmptyResults", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.OpenComponent<MudText>(11);
                emptyBuilder.AddComponentParameter(12, "Class", "mt-10");
                emptyBuilder.AddComponentParameter(13, "Align", Align.Center);
                emptyBuilder.AddComponentParameter(14, "Typo", Typo.h5);
                emptyBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddMarkupContent(16, "No spotlighted participants.");
                }));
                emptyBuilder.CloseComponent();
            }));
            // Template for one SpotlightedParticipant, writing its Id and Order on one flex row;
            // AddContent text-encodes the values while the bold labels go in as raw markup.
            stackBuilder.AddComponentParameter(17, "ItemTemplate", (RenderFragment<SpotlightedParticipant>)(spotlightedParticipant => itemBuilder =>
            {
                itemBuilder.OpenComponent<MudPaper>(18);
                itemBuilder.AddComponentParameter(19, "Class", "d-flex flex-row align-center gap-2");
                itemBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(paperBuilder =>
                {
                    paperBuilder.OpenComponent<MudText>(21);
                    paperBuilder.AddComponentParameter(22, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(24, "<b>UserId:</b> ");
                        textBuilder.AddContent(25, spotlightedParticipant.Id);
                    }));
                    paperBuilder.CloseComponent();

                    paperBuilder.OpenComponent<MudText>(27);
                    paperBuilder.AddComponentParameter(28, "Typo", Typo.body2);
                    paperBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddMarkupContent(30, "<b>Order:</b> ");
                        textBuilder.AddContent(31, spotlightedParticipant.Order);
                    }));
                    paperBuilder.CloseComponent();
                }));
                itemBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(32, "<br>");

        builder.OpenComponent<MudButton>(33);
        builder.AddComponentParameter(34, "Variant", Variant.Filled);
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StartLocalSpotlight));
        // Both buttons take Disabled from the same CanLocalSpotlight call.
        builder.AddComponentParameter(36, "Disabled", !CanLocalSpotlight());
        builder.AddAttribute(37, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(38, "Start Local Spotlight");
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(40);
        builder.AddComponentParameter(41, "Variant", Variant.Filled);
        builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, StopLocalSpotlight));
        builder.AddComponentParameter(43, "Disabled", !CanLocalSpotlight());
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.AddContent(45, "Stop Local Spotlight");
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // OnInitialized runs once before the first render, so the binding context is set before
        // BuildRenderTree reads the view model.
        InitializeTracking("debugComponents", "callLocalSpotlightControls");
        SetBindingContext(callSpotlightViewModel);
    }

    /// <summary>
    /// Hides the base Dispose; since the class lists IDisposable again, calls through that
    /// interface, such as Blazor's disposal, land here and forward to the base.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }

    private void StartLocalSpotlight()
    {
        // This method does not call CanExecute itself; it passes null just as CanLocalSpotlight
        // does.
        callSpotlightViewModel.StartLocalSpotlightCommand.Execute(null);
    }

    private void StopLocalSpotlight()
    {
        callSpotlightViewModel.StopLocalSpotlightCommand.Execute(null);
    }

    private bool CanLocalSpotlight()
    {
        return callSpotlightViewModel.StartLocalSpotlightCommand.CanExecute(null);
    }
}
