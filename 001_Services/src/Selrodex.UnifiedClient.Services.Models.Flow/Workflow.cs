/*
 * A workflow with its published versions; each version has an id, a number, a mode and a publish
 * date.
 */
namespace Selrodex.UnifiedClient.Services.Models.Flow;

public class Workflow
{
    public string WorkflowId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime Created { get; set; }
    public DateTime Updated { get; set; }
    /// <summary>
    /// Starts empty, so a workflow with no versions enumerates nothing instead of throwing.
    /// </summary>
    public List<Version> Versions { get; set; } = new();

    public class Version
    {
        public string VersionId { get; set; } = string.Empty;
        public int VersionNumber { get; set; }
        public string Mode { get; set; } = string.Empty;
        public DateTime Published { get; set; }
    }
}
