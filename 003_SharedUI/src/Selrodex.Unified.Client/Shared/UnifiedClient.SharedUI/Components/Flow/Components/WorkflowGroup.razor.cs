/*
 * Renders a list of workflows through the generic Collection component, with each item drawn as a
 * WorkflowCard, laid out in MaxColumns columns with spacing 2. Collection is also given an
 * EmptyResults fragment with centered subtitle text from the localized EmptyWorkflows string.
 * Tracking is set up under the flow prefix when the component initializes.
 */
using Selrodex.UnifiedClient.ViewModels;
using Selrodex.UnifiedClient.Resources;
using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow;

public class WorkflowGroup : NowComponent
{
    /// <summary>
    /// Defaults to an empty list, so Collection receives a non-null list when the parent does not
    /// set it.
    /// </summary>
    [Parameter] public List<WorkflowDM> Workflows { get; set; } = new();
    /// <summary>
    /// Passed unchanged as Collection's Columns; no bounds are checked here.
    /// </summary>
    [Parameter] public int MaxColumns { get; set; } = 1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Collection<WorkflowDM>>(0);
        builder.AddComponentParameter(1, "Items", Workflows);
        builder.AddComponentParameter(2, "Columns", MaxColumns);
        builder.AddComponentParameter(3, "Spacing", 2);
        builder.AddComponentParameter(4, "EmptyResults", (RenderFragment)(emptyBuilder =>
        {
            emptyBuilder.OpenComponent<MudText>(5);
            emptyBuilder.AddComponentParameter(6, "Class", "mt-2");
            emptyBuilder.AddComponentParameter(7, "Align", Align.Center);
            emptyBuilder.AddComponentParameter(8, "Typo", Typo.subtitle2);
            emptyBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(10, Strings.EmptyWorkflows);
            }));
            emptyBuilder.CloseComponent();
        }));
        builder.AddComponentParameter(11, "ItemTemplate", (RenderFragment<WorkflowDM>)(workflow => itemBuilder =>
        {
            // Each item becomes one WorkflowCard bound to that workflow.
            itemBuilder.OpenComponent<WorkflowCard>(12);
            itemBuilder.AddComponentParameter(13, "Workflow", workflow);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Initialize tracking with flow prefix for workflow group components
        InitializeTracking("flow", "workflowGroup");
    }
}
