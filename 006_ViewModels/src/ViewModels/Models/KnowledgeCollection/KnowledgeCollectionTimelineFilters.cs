/*
 * Timeline flags, one bit each; All is 15, combining 1, 2, 4 and 8.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.KnowledgeCollection;

[Flags]
public enum KnowledgeCollectionTimelineFilters
{
    None = 0,
    Images = 1 << 0,
    Calls = 1 << 1,
    Videos = 1 << 2,
    Files = 1 << 3,
    All = Images | Calls | Videos | Files
}
