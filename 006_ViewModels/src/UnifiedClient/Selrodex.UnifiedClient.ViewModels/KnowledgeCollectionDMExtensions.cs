using System.Collections.Generic;
using System.Linq;

namespace Selrodex.UnifiedClient.ViewModels
{
    public static class KnowledgeCollectionExtensions
    {
        /// <summary>
        /// Orders collections descending by <see cref="KnowledgeCollectionDM.LastUpdated"/>, <see cref="KnowledgeCollectionDM.StartTime"/>, <see cref="KnowledgeCollectionDM.Id"/>
        /// </summary>
        public static IOrderedEnumerable<KnowledgeCollectionDM> OrderCollections(
            this IEnumerable<KnowledgeCollectionDM> collections)
        {
            return collections
                .OrderByDescending(c => c.LastUpdated)  // Descending by LastUpdated
                .ThenByDescending(c => c.StartTime)     // Descending by StartTime
                .ThenByDescending(c => c.Id);           // Descending by Id
        }
    }
}
