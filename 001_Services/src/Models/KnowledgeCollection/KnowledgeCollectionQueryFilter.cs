/*
 * Holds search, date and paging options for a knowledge collection query and turns them into a URL
 * query string. Page size, authoredOnly and excludeAuthored are always written; the other
 * parameters are written only when set.
 */
using System.Net;

namespace Selrodex.UnifiedClient.Services.Models.KnowledgeCollection;

public class KnowledgeCollectionQueryFilter
{
    private const string ISOTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

    #region type

    public bool AuthoredOnly { get; set; }

    public bool ExcludeAuthored { get; set; }

    #endregion

    #region filters

    public string? SearchTerm { get; set; }

    public DateTime? Before { get; set; }

    public DateTime? After { get; set; }

    public DateTime? StartTime { get; set; }

    #endregion

    #region paging

    public int PageSize { get; set; } = 15;

    #endregion

    /// <summary>
    /// With defaults this gives "pageSize=15&amp;authoredOnly=False&amp;excludeAuthored=False",
    /// since bool formats as capitalized text. A search term "a b" adds "&amp;searchTerm=a+b".
    /// Dates are not converted to UTC: the stored clock time is written with a literal Z.
    /// </summary>
    public string ToQueryString()
    {
        var query = $"pageSize={PageSize}&authoredOnly={AuthoredOnly}&excludeAuthored={ExcludeAuthored}";
        if (!string.IsNullOrEmpty(SearchTerm))
        {
            query += $"&searchTerm={WebUtility.UrlEncode(SearchTerm)}";
        }
        if (Before.HasValue)
        {
            query += $"&before={Before.Value.ToString(ISOTimeFormat)}";
        }
        if (After.HasValue)
        {
            query += $"&after={After.Value.ToString(ISOTimeFormat)}";
        }
        if (StartTime.HasValue)
        {
            query += $"&startTime={StartTime.Value.ToString(ISOTimeFormat)}";
        }

        return query;
    }

    /// <summary>
    /// The shallow copy is enough here because every member is a value type or a string.
    /// </summary>
    public KnowledgeCollectionQueryFilter Clone()
    {
        return (KnowledgeCollectionQueryFilter)this.MemberwiseClone();
    }
}
