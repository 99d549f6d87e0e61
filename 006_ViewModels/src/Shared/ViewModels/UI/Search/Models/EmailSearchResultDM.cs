/*
 * An email search result whose properties are all init-only. Although it derives from
 * ObservableObject and implements ISearchResultDM, none of its properties raises change
 * notifications after creation.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels
{
    public class EmailSearchResultDM : ObservableObject, ISearchResultDM
    {
        public string Url { get; init; } = string.Empty;
        public string BodyPreview { get; init; } = string.Empty;
        public string From { get; init; } = string.Empty;
        public string Subject { get; init; } = string.Empty;
        public bool HasAttachments { get; init; }
        public DateTime ReceivedDateTime { get; init; }
        public DateTime SentDateTime { get; init; }
    }
}
