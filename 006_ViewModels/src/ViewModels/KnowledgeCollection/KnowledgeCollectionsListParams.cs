/*
 * Collection list filter flags; All is 3, MyCollections 1 plus Shared 2.
 */
namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection;

[Flags]
public enum KnowledgeCollectionsListFilters
{
    None = 0,
    MyCollections = 1 << 0,
    Shared = 1 << 1,
    All = MyCollections | Shared
};
