
/*
 * Renders a titled panel listing the scheduled jobs for one day, above a row of status chips that
 * filter that list. The injected view model is handed to SetBindingContext at initialization and
 * receives the Date parameter every time parameters are set. It supplies the Jobs collection that
 * each render reads. Chip selections are OR-combined into a single FlowJobStatus value and written
 * to the view model's Filter. The render tree is built by hand, so each builder method and lambda
 * keeps its own sequence numbers, and those numbers must stay stable from one render to the next.
 */
using Selrodex.UnifiedClient.Resources;
using Selrodex.UnifiedClient.ViewModels;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using MudBlazor;
using Selrodex.UnifiedClient.SharedUI.Shared;



#pragma warning disable 0649

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public class ScheduledJobGroup : NowComponent, IDisposable
    {
        [Parameter] public bool IsMobile { get; set; }

        /// <summary>
        /// This component writes Date and Filter on this view model and reads its Jobs on every
        /// render.
        /// </summary>
        [Inject] private IScheduledJobGroupViewModel viewModel { get; set; }

        /// <summary>
        /// Defaults to today's date and is copied into the view model in OnParametersSet.
        /// </summary>
        [Parameter] public DateTime Date { get; set; } = DateTime.Today;

        [Parameter] public string Title { get; set; } = string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Elevation", 0);
            builder.AddComponentParameter(2, "Class", "bg-white p-3 rounded-3");
            // On mobile, the inline rule makes the panel background transparent even though the
            // bg-white class is still applied.
            builder.AddComponentParameter(3, "Style", IsMobile ? "background: transparent !important" : string.Empty);
            // BuildGroupContent runs later with its own builder, so its sequence numbers start
            // again at 0.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)BuildGroupContent);
            builder.CloseComponent();
        }

        private void BuildGroupContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Class", "mb-4");
            builder.AddComponentParameter(2, "Typo", Typo.h6);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(0, Title)));
            builder.CloseComponent();

            builder.OpenComponent<MudChipSet<FlowJobStatus>>(4);
            builder.AddComponentParameter(5, "Class", "mb-3");
            builder.AddComponentParameter(6, "SelectionMode", SelectionMode.MultiSelection);
            // The callback is created with this component as its receiver, and it fires with the
            // full set of currently selected statuses.
            builder.AddComponentParameter(7, "SelectedValuesChanged", EventCallback.Factory.Create<IReadOnlyCollection<FlowJobStatus>>(this, HandleSelectedJobStatusChanged));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(chipBuilder =>
            {
                // The four active statuses are passed true so they start selected. The last three
                // are passed null, which leaves their Default parameter unset.
                BuildStatusChip(chipBuilder, 0, FlowJobStatus.Scheduled, Strings.Scheduled, true);
                BuildStatusChip(chipBuilder, 1, FlowJobStatus.NotStarted, Strings.NotStarted, true);
                BuildStatusChip(chipBuilder, 2, FlowJobStatus.InProgress, Strings.InProgress, true);
                BuildStatusChip(chipBuilder, 3, FlowJobStatus.Overdue, Strings.Overdue, true);
                BuildStatusChip(chipBuilder, 4, FlowJobStatus.Completed, Strings.Completed, null);
                BuildStatusChip(chipBuilder, 5, FlowJobStatus.Abandoned, Strings.Abandoned, null);
                BuildStatusChip(chipBuilder, 6, FlowJobStatus.Unknown, Strings.Unknown, null);
            }));
            builder.CloseComponent();

            builder.OpenComponent<Collection<ScheduledJobDM>>(9);
            // Jobs is read afresh on every render, so the list reflects whatever Date and Filter
            // the view model last received.
            builder.AddComponentParameter(10, "Items", viewModel.Jobs);
            builder.AddComponentParameter(11, "Spacing", 3);
            builder.AddComponentParameter(12, "EmptyResults", (RenderFragment)(emptyBuilder =>
            {
                emptyBuilder.OpenComponent<MudText>(0);
                emptyBuilder.AddComponentParameter(1, "Class", "mt-2");
                emptyBuilder.AddComponentParameter(2, "Align", Align.Center);
                emptyBuilder.AddComponentParameter(3, "Typo", Typo.subtitle2);
                emptyBuilder.AddComponentParameter(4, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, Strings.EmptyScheduledJobs)));
                emptyBuilder.CloseComponent();
            }));
            builder.AddComponentParameter(13, "ItemTemplate", (RenderFragment<ScheduledJobDM>)(scheduledJob => jobBuilder =>
            {
                // When running in the browser (WebAssembly), each card is rendered bare. Elsewhere
                // it is wrapped in a TargetElement. The two branches use distinct sequence
                // numbers, so the diff never treats one branch's frames as the other's.
                if (OperatingSystem.IsBrowser())
                {
                    jobBuilder.OpenComponent<ScheduledJobCard>(0);
                    jobBuilder.AddComponentParameter(1, "Job", scheduledJob);
                    jobBuilder.CloseComponent();
                    return;
                }

                jobBuilder.OpenComponent<TargetElement>(2);
                // The name is the job date in the current culture's short date format, so jobs on
                // the same day share one name.
                jobBuilder.AddComponentParameter(3, "Name", scheduledJob.JobScheduledDate.ToShortDateString());
                jobBuilder.AddComponentParameter(4, "ChildContent", (RenderFragment)(targetBuilder =>
                {
                    targetBuilder.OpenComponent<ScheduledJobCard>(0);
                    targetBuilder.AddComponentParameter(1, "Job", scheduledJob);
                    targetBuilder.CloseComponent();
                }));
                jobBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Passing null for isDefault omits the Default parameter entirely, so the chip keeps
        /// MudChip's own default value.
        /// </summary>
        private static void BuildStatusChip(RenderTreeBuilder builder, int sequence, FlowJobStatus value, string text, bool? isDefault)
        {
            // The region gives each chip its own sequence scope, so the inner numbers 0 to 5 can
            // repeat for every chip while the caller's sequence keeps the chips apart.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudChip<FlowJobStatus>>(0);
            builder.AddComponentParameter(1, "Value", value);
            // Component parameters are assigned by name at runtime. The cast makes the value
            // nullable, so a mismatch with the parameter type would only surface then.
            builder.AddComponentParameter(2, "Variant", (Variant?)Variant.Text);
            builder.AddComponentParameter(3, "Color", (Color?)Color.Primary);
            if (isDefault.HasValue)
            {
                builder.AddComponentParameter(4, "Default", isDefault);
            }
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {

            InitializeTracking("flow", "scheduledJobGroup");
            // The same injected instance then serves as the binding context for the component's
            // lifetime.
            SetBindingContext(viewModel);
        }

        public void Dispose()
        {
            // Only forwards to the base class's disposal.
            base.Dispose();
        }

        protected override void OnParametersSet()
        {
            // This runs on the first parameter set and again whenever the parent re-renders, even
            // if Date is unchanged.
            viewModel.Date = Date;
        }

        private void HandleSelectedJobStatusChanged(IReadOnlyCollection<FlowJobStatus> values)
        {
            // Starts from the enum's zero value, so a null or empty selection produces that value
            // as the filter.
            FlowJobStatus combinedStatus = default;
            if (values is not null)
            {
                foreach (var enumEntry in values)
                {
                    // For example, selecting Scheduled and Overdue yields Scheduled | Overdue.
                    combinedStatus |= enumEntry;
                }
            }

            // The filter is assigned once after the loop, so the view model sees a single combined
            // value for each change.
            viewModel.Filter = combinedStatus;
        }
    }
}
