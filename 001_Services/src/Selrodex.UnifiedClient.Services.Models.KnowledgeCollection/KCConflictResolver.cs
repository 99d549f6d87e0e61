using Selrodex.UnifiedClient.Utility.Models;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

/// <summary>Keeps the more recently updated copy of a knowledge collection.</summary>
public class KCConflictResolver : IConflictResolver<KnowledgeCollection>
{
    public KnowledgeCollection Resolve(KnowledgeCollection existing, KnowledgeCollection incoming) =>
        incoming.LastUpdated > existing.LastUpdated ? incoming : existing;
}
