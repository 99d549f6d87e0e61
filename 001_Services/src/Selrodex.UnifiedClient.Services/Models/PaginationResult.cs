/*
 * One page of values with a total count and optional links to the next and previous pages.
 * PageSize is the number of values actually returned.
 */
namespace Selrodex.UnifiedClient.Services.Models;

public class PaginationResult<T>
{
    public List<T> Values { get; set; } = new();

    public int TotalCount { get; set; }

    public int PageSize => Values.Count;

    public int? RequestedPageSize { get; set; }

    /// <summary>
    /// True only when the returned count equals the requested size. A request for 15 that returns
    /// 15 reports more, 12 reports none, and a null requested size never reports more.
    /// </summary>
    public bool HasMoreResults => RequestedPageSize == PageSize;

    public string? NextPage { get; set; }

    public string? PrevPage { get; set; }
}
