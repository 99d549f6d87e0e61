namespace Selrodex.UnifiedClient.Services.Models.Search
{
    /// <summary>
    /// Represents the result of a document link search operation.
    /// </summary>
    public class DoclinkResult
    {
        /// <summary>
        /// Gets the URL of the document.
        /// </summary>
        public string Url { get; init; } = string.Empty;

        /// <summary>
        /// Gets or sets the title of the document.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the image associated with the document.
        /// </summary>
        public string Image { get; set; } = string.Empty;
    }
}
