/*
 * A knowledge collection search result with init-only properties. Most default to empty values,
 * but Name and Description have no initializer and stay null unless they are set at creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class KnowledgeCollectionSearchResultDM : ObservableObject, ISearchResultDM
    {
        public string Name { get; init; }
        public string Description { get; init; }
        public string Url { get; init; } = string.Empty;
        public DateTime StartTime { get; init; }
        public string Author { get; init; } = string.Empty;
        public List<string> Tags { get; init; } = new();
        public string ThumbnailUrl { get; init; } = string.Empty;
    }
}
