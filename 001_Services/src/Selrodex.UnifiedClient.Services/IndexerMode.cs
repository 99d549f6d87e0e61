namespace Selrodex.UnifiedClient.Services;

/// <summary>The search index the INDEX_API search endpoint queries (its "type" parameter).</summary>
public enum IndexerMode
{
    KnowledgeCollections
}
