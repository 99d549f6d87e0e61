/*
 * Carries the outcome of a collection action: whether it closed, whether a report was generated,
 * and a SharePoint URL, which starts empty.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public class KnowledgeCollectionActionMessage
    {
        public bool Closed { get; set; }
        public bool ReportGenerated { get; set; }
        public string SharepointUrl { get; set; } = string.Empty;
    }
}
