/*
 * An init-only pair of a field name and its highlighted segments text.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public class ContentHighlightsDM
    {
        public string Field { get; init; } = string.Empty;
        public string Segments { get; init; } = string.Empty;
    }
}
