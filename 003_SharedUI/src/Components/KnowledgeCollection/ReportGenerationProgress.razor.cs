/*
 * Shows a small, dark, draggable overlay with a "generating report" label and a spinner while the
 * injected view model reports that processing is in progress. Visibility is read from the view
 * model on each render and not kept in this component. During initialization, tracking is set up
 * first and then the view model is registered through SetBindingContext. Dispose only forwards to
 * the base component.
 */
using AsyncAwaitBestPractices;
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;

namespace Selrodex.UnifiedClient.SharedUI.Components.KnowledgeCollection;

public class ReportGenerationProgress : NowComponent, IDisposable
{
    /// <summary>
    /// Semi-opaque black panel, placed 12px from the right and 12px above the app bar height.
    /// </summary>
    private const string OverlayStyle = "background-color: black; opacity: 80%; padding: 8px; right: 12px; bottom: calc(var(--mud-appbar-height) + 12px)";

    [Inject]
    private IReportGenerationProgressViewModel viewModel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DraggableOverlayPaper>(0);
        // The overlay stays in the render tree, and this flag only toggles whether it shows.
        builder.AddComponentParameter(1, "IsVisible", viewModel.ProcessingInProgress);
        builder.AddComponentParameter(2, "Size", Size.Small);
        builder.AddComponentParameter(3, "Style", OverlayStyle);
        builder.AddAttribute(4, "Content", (RenderFragment)(content =>
        {
            content.OpenComponent<MudStack>(5);
            content.AddComponentParameter(6, "AlignItems", (AlignItems?)AlignItems.Center);
            content.AddComponentParameter(7, "Justify", (Justify?)Justify.Center);
            content.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudText>(9);
                stack.AddComponentParameter(10, "Class", "fw-bolder mb-3");
                stack.AddComponentParameter(11, "Typo", Typo.body2);
                stack.AddComponentParameter(12, "Style", "color: white");
                // Label text comes from the Strings resource.
                stack.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, Strings.GeneratingReport)));
                stack.CloseComponent();

                stack.OpenComponent<MudProgressCircular>(15);
                stack.AddComponentParameter(16, "Color", Color.Info);
                // Indeterminate because no progress amount is available here, so the circle spins
                // continuously.
                stack.AddComponentParameter(17, "Indeterminate", true);
                stack.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        InitializeTracking("collection", "progress");
        // Registers the view model after tracking has been set up.
        SetBindingContext(viewModel);
    }

    /// <summary>
    /// Because the class lists IDisposable again, calls through that interface reach this method,
    /// which only calls the base Dispose.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }
}
