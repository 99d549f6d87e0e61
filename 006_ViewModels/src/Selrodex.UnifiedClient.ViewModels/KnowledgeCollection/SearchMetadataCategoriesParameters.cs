/*
 * Record pairing a search term with a list of category Ids for a metadata category search.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.ViewModels.KnowledgeCollection
{
    public record SearchMetadataCategoriesParameters(string SearchTerm, List<string> CategoryIds);
}
