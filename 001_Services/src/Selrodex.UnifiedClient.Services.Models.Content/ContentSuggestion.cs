/*
 * A search suggestion that pairs display text with the value to use.
 */
namespace Selrodex.UnifiedClient.Services.Models.Content;

public class ContentSuggestion
{
    public string Label { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
