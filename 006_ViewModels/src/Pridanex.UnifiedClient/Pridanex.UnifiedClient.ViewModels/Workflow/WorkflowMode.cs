namespace Selrodex.UnifiedClient.ViewModels
{
    public enum WorkflowMode
    {
        Unknown = 0,
        //Workflow is in draft mode or edit mode. No additions are made until publish.
        Draft = 1,
        //Workflow can be request permission to publish. "Review"
        Approval = 2,
        //Workflow changes are committed in real time
        Live = 3,
    }
}
