/*
 * A content search result whose observable properties are generated by the MVVM Toolkit from the
 * annotated fields. Each assignment that changes a value raises a change notification for bound
 * views. Update copies another result into this instance property by property, so an existing item
 * can be refreshed in place without being replaced.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Selrodex.UnifiedClient.ViewModels
{
    public partial class ContentSearchResultDM : ObservableObject, ISearchResultDM
    {
        [ObservableProperty]
        private string id = string.Empty;
        [ObservableProperty]
        private string name = string.Empty;
        [ObservableProperty]
        private string url = string.Empty;
        [ObservableProperty]
        private string author = string.Empty;
        [ObservableProperty]
        private string type = string.Empty;
        [ObservableProperty]
        private DateTime modifiedTime = DateTime.MinValue;
        [ObservableProperty]
        private IList<ContentHighlightsDM> highlights = new List<ContentHighlightsDM>();
        [ObservableProperty]
        private byte[] thumbnail = Array.Empty<byte>();

        public void Update(ContentSearchResultDM result)
        {
            Id = result.Id;
            Name = result.Name;
            Url = result.Url;
            Author = result.Author;
            Type = result.Type;
            ModifiedTime = result.ModifiedTime;
            // A new list is made so that later edits to the other result's list do not show here,
            // while the thumbnail array is shared rather than copied.
            Highlights = new List<ContentHighlightsDM>(result.Highlights);
            Thumbnail = result.Thumbnail;
        }
    }
}
