/*
 * Plain data model of a workflow: id, name, description, created and updated times, and its
 * versions with number, mode and publish time.
 */
namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of a Flow workflow and its versions.</summary>
public class WorkflowDM
{
    public string WorkflowId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    /// <summary>
    /// Version here is the nested class below, not System.Version.
    /// </summary>
    public List<Version> Versions { get; set; } = new();

    public class Version
    {
        public string VersionId { get; set; } = string.Empty;
        public int VersionNumber { get; set; }
        /// <summary>
        /// Defaults to WorkflowMode.Unknown until set.
        /// </summary>
        public WorkflowMode Mode { get; set; } = WorkflowMode.Unknown;
        public DateTime Published { get; set; }
    }
}
