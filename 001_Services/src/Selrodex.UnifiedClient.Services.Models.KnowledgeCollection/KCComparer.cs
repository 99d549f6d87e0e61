namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

/// <summary>Knowledge collections are the same collection when their ids match.</summary>
public class KCComparer : IEqualityComparer<KnowledgeCollection>
{
    public bool Equals(KnowledgeCollection? x, KnowledgeCollection? y) =>
        ReferenceEquals(x, y) || (x != null && y != null && string.Equals(x.Id, y.Id, StringComparison.OrdinalIgnoreCase));

    public int GetHashCode(KnowledgeCollection obj) => StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Id ?? string.Empty);
}
