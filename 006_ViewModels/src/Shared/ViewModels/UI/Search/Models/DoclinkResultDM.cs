/*
 * A document link result whose Url is fixed when created, while Title and Image remain settable.
 */
namespace Selrodex.UnifiedClient.ViewModels
{
    public class DoclinkResultDM
    {
        public string Url { get; init; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Image { get; set; } = string.Empty;
    }
}
