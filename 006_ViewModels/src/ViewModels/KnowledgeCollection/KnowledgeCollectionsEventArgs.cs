namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

/// <summary>
/// Class containing the arguments used in KnowledgeCollection event handlers
/// </summary>
public class KnowledgeCollectionsEventArgs
{
    public string KnowledgeCollectionId { get; set; }
}
