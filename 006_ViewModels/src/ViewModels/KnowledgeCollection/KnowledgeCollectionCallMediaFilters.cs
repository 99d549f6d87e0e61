/*
 * Call media filter flags; All is 3, Images 1 plus Videos 2.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

[Flags]
public enum KnowledgeCollectionCallMediaFilters
{
    None = 0,
    Images = 1 << 0,
    Videos = 1 << 1,
    All = Images | Videos
}
