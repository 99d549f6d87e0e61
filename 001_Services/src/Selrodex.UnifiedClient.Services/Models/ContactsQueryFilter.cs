/*
 * Carries the contact-list query options and turns them into and back out of a URL query string.
 * ToQueryString builds the query for a request, and FromNextPage rebuilds a filter from a
 * next-page link so paging can go on with the same options. Page starts at 1 and PageSize at 15,
 * and FromNextPage falls back to those same numbers.
 */
namespace Selrodex.UnifiedClient.Services.Models
{
    public class ContactsQueryFilter
    {
        public string Filter { get; set; } = string.Empty;
        public IEnumerable<string> GroupIds { get; set; } = Array.Empty<string>();
        public bool Favorites { get; set; }
        public bool DirectorySearch { get; set; }
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;

        /// <summary>
        /// The flags and paging values are always written. With the defaults the result is
        /// "?favorites=False&amp;directorySearch=False&amp;page=1&amp;pageSize=15".
        /// </summary>
        public string ToQueryString()
        {
            var queryStr = $"?favorites={Favorites}&directorySearch={DirectorySearch}&page={Page}&pageSize={PageSize}";
            if (GroupIds.Any())
            {
                // Ids are comma-joined as they are, so ["a","b"] adds "&groupIds=a,b". An empty
                // sequence adds nothing.
                queryStr += "&groupIds=" + string.Join(',', GroupIds);
            }
            if (!string.IsNullOrWhiteSpace(Filter))
            {
                // The text is escaped, so "a b" becomes "&filter=a%20b". Blank text is left out.
                queryStr += "&filter=" + Uri.EscapeDataString(Filter);
            }

            return queryStr;
        }

        /// <summary>
        /// Returns null when the link is null, empty or has no '?'. Otherwise everything from the
        /// '?' on is parsed, and ParseQueryString skips that leading '?'.
        /// </summary>
        public static ContactsQueryFilter? FromNextPage(string? nextPage)
        {
            if (!string.IsNullOrEmpty(nextPage))
            {
                var index = nextPage.IndexOf('?');
                if (index >= 0)
                {
                    var queryStr = System.Web.HttpUtility.ParseQueryString(nextPage[index..]);// can not use System.Text.Query because it does not handle multiple query string values with the same name
                    // Repeated keys come back from the collection joined by commas, so the split
                    // below handles both "a,b" and two separate keys.
                    var groupIds = queryStr["GroupIds"] ?? string.Empty;
                    // Missing or unparsable values fall back to false, page 1 and page size 15.
                    return new ContactsQueryFilter()
                    {
                        Filter = queryStr["Filter"] ?? string.Empty,
                        GroupIds = groupIds.Split(',', StringSplitOptions.RemoveEmptyEntries),
                        Favorites = bool.TryParse(queryStr["Favorites"], out var favorites) && favorites,
                        DirectorySearch = bool.TryParse(queryStr["DirectorySearch"], out var directorySearch) && directorySearch,
                        Page = int.TryParse(queryStr["Page"], out var page) ? page : 1,
                        PageSize = int.TryParse(queryStr["PageSize"], out var pageSize) ? pageSize : 15
                    };
                }
            }

            return null;
        }
    }
}
