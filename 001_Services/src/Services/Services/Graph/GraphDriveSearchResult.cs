/*
 * Models one page of drive search results: per-item drive id, folder flag, name, author and
 * modification time, plus the URL for fetching the next page.
 */
namespace Selrodex.UnifiedClient.Services.Services.Graph;

public class GraphDriveSearchItem
{
	public string DriveId { get; set; } = string.Empty;
	public bool IsFolder { get; set; }
	public string Name { get; set; } = string.Empty;
	public string Author { get; set; } = string.Empty;
	public DateTime ModifiedTime { get; set; } = DateTime.MinValue;
}

public class GraphDriveSearchResult
{
	public string NextPageRequestUrl { get; set; } = string.Empty;
	public List<GraphDriveSearchItem> Items { get; set; } = new();
}
