/*
 * Maps a scheduled job's status and overdue flag, or a task's state, to the MudBlazor colors and
 * variants, CSS class names, inline styles and localized labels used by the flow views. Most job
 * helpers check IsOverdue first, so an overdue job reads red with the Overdue label whatever its
 * status. The button helpers ignore the overdue check. Completed and Abandoned jobs never count as
 * overdue.
 */
using System;
using Selrodex.UnifiedClient.ViewModels;
using MudBlazor;
using Strings = Selrodex.UnifiedClient.Resources.Strings;

namespace Selrodex.UnifiedClient.SharedUI.Components.Flow
{
    public static class FlowStyles
    {
        public static string JobCardClass(ScheduledJobDM job)
            => IsOverdue(job) ? "red" : "transparent";

        public static string JobAvatarClass(ScheduledJobDM job)
            => IsOverdue(job) ? "red" : "gray";

        /// <summary>
        /// Example: a Completed job with IsOverdue set is not overdue here and gets "blue", while
        /// an Active job with the flag set gets "red".
        /// </summary>
        public static string JobChipClass(ScheduledJobDM job)
            => IsOverdue(job) ? "red" : job.JobStatus switch
            {
                FlowJobStatus.Completed => "blue",
                FlowJobStatus.Active => "green",
                FlowJobStatus.Abandoned => "orange",
                _ => "gray"
            };

        /// <summary>
        /// Overdue jobs return an empty style, as do Scheduled and NotStarted jobs through the
        /// default arm.
        /// </summary>
        public static string JobChipStyle(ScheduledJobDM job)
            => IsOverdue(job) ? string.Empty : job.JobStatus switch
            {
                FlowJobStatus.Completed => "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);",
                FlowJobStatus.Active => "background-color:transparent;border-color:var(--mud-palette-success-darken);color:var(--mud-palette-success-darken);",
                FlowJobStatus.Abandoned => "background-color:transparent;border-color:var(--mud-palette-warning-darken);color:var(--mud-palette-warning-darken);",
                _ => string.Empty
            };

        /// <summary>
        /// Non-overdue jobs share the task color table, so Active jobs get Success.
        /// </summary>
        public static Color JobChipColor(ScheduledJobDM job)
            => IsOverdue(job) ? Color.Error : ChipColor(job.JobStatus);

        /// <summary>
        /// An overdue Active job still gets Warning, and an Overdue status also falls to the
        /// Warning default.
        /// </summary>
        public static Color JobButtonColor(ScheduledJobDM job)
            => job.JobStatus switch
            {
                FlowJobStatus.Completed or FlowJobStatus.Abandoned => Color.Info,
                FlowJobStatus.Scheduled or FlowJobStatus.NotStarted => Color.Success,
                _ => Color.Warning
            };

        /// <summary>
        /// Returns inline CSS declarations, grouped the same way as JobButtonColor.
        /// </summary>
        public static string JobButtonClass(ScheduledJobDM job)
            => job.JobStatus switch
            {
                FlowJobStatus.Completed or FlowJobStatus.Abandoned => "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);",
                FlowJobStatus.Scheduled or FlowJobStatus.NotStarted => "background-color:transparent;border-color:var(--mud-palette-success-darken);color:var(--mud-palette-success-darken);",
                _ => "background-color:transparent;border-color:var(--mud-palette-warning-darken);color:var(--mud-palette-warning-darken);"
            };

        /// <summary>
        /// Any status other than Scheduled, NotStarted or Active, including Overdue, shows the
        /// ViewReport label.
        /// </summary>
        public static string JobButtonText(ScheduledJobDM job)
            => job.JobStatus switch
            {
                FlowJobStatus.Scheduled => Strings.Start,
                FlowJobStatus.NotStarted => Strings.Start,
                FlowJobStatus.Active => Strings.Resume,
                _ => Strings.ViewReport
            };

        /// <summary>
        /// Filled marks overdue or not-yet-started jobs, and Outlined covers Active, Completed and
        /// Abandoned ones.
        /// </summary>
        public static Variant JobChipVariant(ScheduledJobDM job)
            => IsOverdue(job) ||
                job.JobStatus == FlowJobStatus.Scheduled ||
                job.JobStatus == FlowJobStatus.NotStarted
                ? Variant.Filled
                : Variant.Outlined;

        public static string JobStatusText(ScheduledJobDM job)
            => IsOverdue(job) ? Strings.Overdue : NonOverdueJobStatusText(job);

        /// <summary>
        /// The unscheduled check runs before the status switch, so a Completed job with no date
        /// reads Unscheduled. Scheduled and NotStarted both read Scheduled.
        /// </summary>
        private static string NonOverdueJobStatusText(ScheduledJobDM job)
            => IsUnscheduled(job) ? Strings.Unscheduled : job.JobStatus switch
            {
                FlowJobStatus.Completed => Strings.Completed,
                FlowJobStatus.Active => Strings.Active,
                FlowJobStatus.Abandoned => Strings.Abandoned,
                _ => Strings.Scheduled
            };

        /// <summary>
        /// Either the flag or the Overdue status is enough, but the terminal statuses override
        /// both. For example, IsOverdue true with Abandoned gives false.
        /// </summary>
        private static bool IsOverdue(ScheduledJobDM job)
            => (job.IsOverdue || job.JobStatus == FlowJobStatus.Overdue)
                && job.JobStatus != FlowJobStatus.Abandoned
                && job.JobStatus != FlowJobStatus.Completed;

        /// <summary>
        /// DateTime.MinValue is treated as "no scheduled date".
        /// </summary>
        private static bool IsUnscheduled(ScheduledJobDM job)
            => job.JobScheduledDate == DateTime.MinValue;

        /// <summary>
        /// Tasks only distinguish Completed and Active, and every other state gets no inline style.
        /// </summary>
        public static string TaskChipStyle(ScheduledJobDM.TaskDatum task)
            => task.State switch
            {
                FlowJobStatus.Completed => "background-color:transparent;border-color:var(--mud-palette-info-darken);color:var(--mud-palette-info-darken);",
                FlowJobStatus.Active => "background-color:transparent;border-color:var(--mud-palette-success-darken);color:var(--mud-palette-success-darken);",
                _ => string.Empty
            };

        public static string TaskChipClass(ScheduledJobDM.TaskDatum task)
            => task.State switch
            {
                FlowJobStatus.Completed => "blue",
                FlowJobStatus.Active => "green",
                _ => "gray"
            };

        /// <summary>
        /// Any task state not listed in ChipColor, Overdue included, gets Success.
        /// </summary>
        public static Color TaskChipColor(ScheduledJobDM.TaskDatum task)
            => ChipColor(task.State);

        /// <summary>
        /// Every state other than Completed or Active, Scheduled included, reads NotStarted.
        /// </summary>
        public static string TaskStatusText(ScheduledJobDM.TaskDatum task)
            => task.State switch
            {
                FlowJobStatus.Completed => Strings.Completed,
                FlowJobStatus.Active => Strings.Active,
                _ => Strings.NotStarted
            };

        /// <summary>
        /// Active, Overdue and any unlisted state all fall to Success.
        /// </summary>
        private static Color ChipColor(FlowJobStatus state)
            => state switch
            {
                FlowJobStatus.Completed => Color.Info,
                FlowJobStatus.Scheduled or FlowJobStatus.NotStarted => Color.Transparent,
                FlowJobStatus.Abandoned  => Color.Warning,
                _ => Color.Success
            };
    }
}
