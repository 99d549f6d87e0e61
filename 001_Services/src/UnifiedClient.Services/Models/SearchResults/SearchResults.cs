using System;
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models.SearchResults
{
    /// <summary>
    /// Represents the results of a search operation, including the entries found,
    /// pagination information, and total page count.
    /// </summary>
    /// <typeparam name="T">Type of the search result entries.</typeparam>
    public class SearchResults<T> where T : ISearchResult
    {
        /// <summary>
        /// Gets or sets the list of search result entries.
        /// </summary>
        public IReadOnlyList<T> Entries { get; set; } = new List<T>();

        /// <summary>
        /// Gets or sets the size of each page in the search results.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Gets or sets the total number of pages available for the search results.
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// Gets or sets the current page index of the search results.
        /// </summary>
        public int CurrentPage { get; set; } = 0;
    }
}
