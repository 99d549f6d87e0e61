/*
 * Renders one task of a scheduled job as a flat card. On the left it shows a "Task N:" label, the
 * workflow name and an optional description. On the right it shows a StatusChip whose class,
 * style, colour and text all come from FlowStyles helpers applied to the Task. The description
 * element is always rendered but hidden with an inline display:none when the workflow description
 * is null or empty. Row layout, alignment and spacing come from nested MudStack components.
 */
using Selrodex.UnifiedClient.Resources;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;

using static Selrodex.UnifiedClient.ViewModels.ScheduledJobDM;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public class TaskCard : NowComponent
    {

        /// <summary>
        /// Shown exactly as given, so the caller decides whether numbering starts at 0 or 1.
        /// </summary>
        [Parameter, EditorRequired] public int Index { get; set; }
        /// <summary>
        /// Must not be null, since DescriptionStyle and the render both dereference it. The default
        /// instance covers the case where no value has been set yet.
        /// </summary>
        [Parameter, EditorRequired] public TaskDatum Task { get; set; } = new TaskDatum();
        [Parameter, EditorRequired] public string JobId { get; set; } = string.Empty;

        /// <summary>
        /// Returns an empty string when the description has text and "display:none;" otherwise. The
        /// element stays in the tree and is only hidden.
        /// </summary>
        private string DescriptionStyle
        {
            get
            {
                return !string.IsNullOrEmpty(Task.WorkflowDescription) ? string.Empty : "display:none;";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenComponent<MudCardContent>(0);
                // p-0 removes the card content's padding so the row sits flush with the card
                // edges.
                cardBuilder.AddComponentParameter(1, "Class", "p-0");
                cardBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildCardContent);
                cardBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildCardContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddComponentParameter(1, "Row", true);
            builder.AddComponentParameter(2, "AlignItems", (AlignItems?)AlignItems.Center);
            // SpaceBetween pushes the text block to the left edge and the status chip to the
            // right.
            builder.AddComponentParameter(3, "Justify", (Justify?)Justify.SpaceBetween);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(rowBuilder =>
            {
                rowBuilder.OpenComponent<MudStack>(0);
                rowBuilder.AddComponentParameter(1, "Row", true);
                // BuildTaskText supplies two siblings, the label and the workflow stack, which sit
                // side by side in this inner row.
                rowBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildTaskText);
                rowBuilder.CloseComponent();

                rowBuilder.OpenComponent<StatusChip>(3);
                // All five StatusChip parameters are marked EditorRequired, and every one is set
                // here.
                rowBuilder.AddComponentParameter(4, "Class", FlowStyles.TaskChipClass(Task));
                rowBuilder.AddComponentParameter(5, "Style", FlowStyles.TaskChipStyle(Task));
                rowBuilder.AddComponentParameter(6, "Color", FlowStyles.TaskChipColor(Task));
                // The variant is always Outlined, whatever the task's state.
                rowBuilder.AddComponentParameter(7, "Variant", Variant.Outlined);
                rowBuilder.AddComponentParameter(8, "Text", FlowStyles.TaskStatusText(Task));
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildTaskText(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(indexBuilder =>
            {
                indexBuilder.AddContent(0, Strings.Task);
                indexBuilder.AddContent(1, " ");
                // With Index 2, the four content frames join to read as Strings.Task followed by "
                // 2:".
                indexBuilder.AddContent(2, Index);
                indexBuilder.AddContent(3, ":");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudStack>(3);
            // Zero spacing keeps the description directly under the workflow name.
            builder.AddComponentParameter(4, "Spacing", 0);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(workflowBuilder =>
            {
                workflowBuilder.OpenComponent<MudText>(0);
                workflowBuilder.AddComponentParameter(1, "Typo", Typo.body2);
                workflowBuilder.AddComponentParameter(2, "ChildContent", (RenderFragment)(nameBuilder => nameBuilder.AddContent(0, Task.WorkflowName)));
                workflowBuilder.CloseComponent();

                workflowBuilder.OpenComponent<MudText>(3);
                // The lowercase "style" is not a declared MudText parameter. It falls into
                // MudText's captured attributes and so reaches the rendered element.
                workflowBuilder.AddComponentParameter(4, "style", DescriptionStyle);
                workflowBuilder.AddComponentParameter(5, "Typo", Typo.body2);
                // The content is still added when the description is empty, because hiding it is
                // left entirely to the style.
                workflowBuilder.AddComponentParameter(6, "ChildContent", (RenderFragment)(descriptionBuilder => descriptionBuilder.AddContent(0, Task.WorkflowDescription)));
                workflowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            InitializeTracking("flow", "taskCard");
        }
    }
}
