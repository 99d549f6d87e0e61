/*
 * Models a scheduled job as a tree: the job holds task data, each task holds steps, each step
 * holds substeps and each substep holds attachments, alongside the users linked to the job.
 * Strings and lists start empty, and non-nullable dates start at DateTime.MinValue, so missing
 * data reads as empty instead of null.
 */
namespace Selrodex.UnifiedClient.Services.Models.Flow;

public class ScheduledJob
{
    public string JobId { get; set; } = string.Empty;
    public string JobName { get; set; } = string.Empty;
    public string TeamName { get; set; } = string.Empty;
    public DateTime JobCreatedDate { get; set; }
    public DateTime JobUpdatedDate { get; set; }
    /// <summary>
    /// The only nullable date in this model, so a job without a due date reads null rather than
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? DueDate { get; set; }
    public DateTime JobScheduledDate { get; set; }
    public string JobStatus { get; set; } = string.Empty;
    /// <summary>
    /// TaskCount and CompletedCount are stored counts in their own right, not derived from
    /// TaskData.
    /// </summary>
    public int TaskCount { get; set; }
    public List<TaskDatum> TaskData { get; set; } = new();
    public int CompletedCount { get; set; }
    /// <summary>
    /// Closed is a separate flag, not derived from JobStatus.
    /// </summary>
    public bool Closed { get; set; }
    public DateTime LastModified { get; set; }
    public int CurrentMetadataVersion { get; set; }
    public bool AllTasksMustBeCompleted { get; set; }
    /// <summary>
    /// Typed as object, so each entry keeps whatever form the deserializer gives it.
    /// </summary>
    public List<object> JobAttachments { get; set; } = new();
    /// <summary>
    /// Plain id strings, while Users holds full User records.
    /// </summary>
    public List<string> AssignedUsers { get; set; } = new();
    public List<object> AssignedGroups { get; set; } = new();
    public List<User> Users { get; set; } = new();
    public string PerformerId { get; set; } = string.Empty;
    public string Performer { get; set; } = string.Empty;
    public string CreatorId { get; set; } = string.Empty;
    public string DebuGLastJobRecordId { get; set; } = string.Empty;

    public class Attachment
    {
        public string AttachmentId { get; set; } = string.Empty;
    }

    public class Step
    {
        public string StepId { get; set; } = string.Empty;
        public string UniqueStepId { get; set; } = string.Empty;
        public string StepTitle { get; set; } = string.Empty;
        public string StepDescription { get; set; } = string.Empty;
        public DateTime Started { get; set; }
        public DateTime Completed { get; set; }
        /// <summary>
        /// Durations are kept as text, not as TimeSpan values.
        /// </summary>
        public string TotalDuration { get; set; } = string.Empty;
        public string ActiveDuration { get; set; } = string.Empty;
        public bool IsCancelled { get; set; }
        /// <summary>
        /// Each substep repeats the step id fields and adds values, a step type and attachments.
        /// </summary>
        public List<Substep> Substeps { get; set; } = new();
        public string UserId { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public bool IsFormStep { get; set; }
    }

    public class Substep
    {
        public string UniqueStepId { get; set; } = string.Empty;
        public string StepId { get; set; } = string.Empty;
        public string StepTitle { get; set; } = string.Empty;
        public string StepDescription { get; set; } = string.Empty;
        /// <summary>
        /// Untyped entries, like the job's attachment and group lists.
        /// </summary>
        public List<object> Values { get; set; } = new();
        public string StepType { get; set; } = string.Empty;
        public List<Attachment> Attachments { get; set; } = new();
    }

    public class TaskDatum
    {
        public string TaskId { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public bool Touched { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
        public DateTime Completed { get; set; }
        public string CompletedBy { get; set; } = string.Empty;
        public string WorkflowId { get; set; } = string.Empty;
        public string WorkflowVersionId { get; set; } = string.Empty;
        public string WorkflowName { get; set; } = string.Empty;
        public string WorkflowDescription { get; set; } = string.Empty;
        public List<Step> Steps { get; set; } = new();
        public List<string> ClientRecordIds { get; set; } = new();
        /// <summary>
        /// The task's data is kept as a single string and is not parsed into fields.
        /// </summary>
        public string Data { get; set; } = string.Empty;
    }

    public class User
    {
        public string ObjectId { get; set; } = string.Empty;
        /// <summary>
        /// Nullable but initialized to an empty string, so it holds null only when null is assigned
        /// explicitly.
        /// </summary>
        public string? UserName { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public string Role { get; set; } = string.Empty;
    }
}
