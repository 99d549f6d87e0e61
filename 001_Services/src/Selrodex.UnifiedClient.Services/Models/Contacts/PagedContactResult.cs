/*
 * One page of contacts with the total count, page number, requested size and a token for the next
 * page.
 */
namespace Selrodex.UnifiedClient.Services.Models.Contacts
{
    public class PagedContactResult
    {
        public IEnumerable<Contact> Values { get; set; } = Array.Empty<Contact>();

        public int TotalCount { get; set; } = 0;

        public int Page { get; set; } = 0;

        /// <summary>
        /// Counts Values on every read, so it can be smaller than RequestedPageSize on the last
        /// page.
        /// </summary>
        public int PageSize => Values.Count();

        public int RequestedPageSize { get; set; } = 0;

        /// <summary>
        /// Null when no further page is known.
        /// </summary>
        public string? NextPage { get; set; } = null;
    }
}
