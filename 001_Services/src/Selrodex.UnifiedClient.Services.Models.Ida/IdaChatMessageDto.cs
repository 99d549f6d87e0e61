/*
 * One chat message with its sender, content and time; Context, RawContext and References are
 * optional strings that stay null when absent.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaChatMessageDto
{
    public string UserId { get; set; } = string.Empty;

    public string UserName { get; set; } = string.Empty;

    public string Content { get; set; } = string.Empty;

    public string? Context { get; set; }

    public string? RawContext { get; set; }

    public string? References { get; set; }

    public DateTimeOffset Timestamp { get; set; }
}
