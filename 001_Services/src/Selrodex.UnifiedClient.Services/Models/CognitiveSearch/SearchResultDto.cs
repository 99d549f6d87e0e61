/*
 * One page of search hits with the total number of matches.
 */
namespace Selrodex.UnifiedClient.Services.Models.CognitiveSearch
{
    public class SearchResultDto
    {
        public List<DocumentSearchResult> SearchResults { get; set; } = new();

        /// <summary>
        /// The total across all results, not the number of hits in this page.
        /// </summary>
        public long TotalCount { get; set; } = 0;
    }
}
