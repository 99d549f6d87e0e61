/*
 * Holds a chat thread's title and initial message, both empty by default.
 */
namespace Selrodex.UnifiedClient.Services.Models.Ida;

public class IdaChatThreadDto
{
    public string Title { get; set; } = string.Empty;
    public string InitialMessage { get; set; } = string.Empty;
}
