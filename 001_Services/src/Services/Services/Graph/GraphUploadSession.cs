/*
 * Holds an upload session's URL, its expiry, and the byte ranges still expected.
 */
namespace Selrodex.UnifiedClient.Services.Services.Graph;

public class GraphUploadSession
{
	public DateTimeOffset? ExpirationDateTime { get; set; }
	public IEnumerable<string> NextExpectedRanges { get; set; } = Array.Empty<string>();
	public string UploadUrl { get; set; } = string.Empty;
}
