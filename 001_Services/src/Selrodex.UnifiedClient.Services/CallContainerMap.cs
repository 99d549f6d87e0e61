/*
 * Call-to-container link that CallContainerMapsClient sends and receives as JSON.
 */
namespace Selrodex.UnifiedClient.Services;

public class CallContainerMap
{
    public string CallId { get; set; } = string.Empty;

    public string ContainerId { get; set; } = string.Empty;

    public DateTimeOffset? LastModified { get; set; }
}
