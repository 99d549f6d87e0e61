using Microsoft.Extensions.Configuration;
using static Selrodex.UnifiedClient.Resources.Strings.KnowledgeCollections;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Configuration settings for the Knowledge Collection service.
    /// </summary>
    public class KnowledgeCollectionServiceSettings
    {
        /// <summary>
        /// Gets or sets the UI copy for the term "Collections".
        /// </summary>
        public CollectionsTerm CollectionsTerm { get; set; }

        /// <summary>
        /// Gets or initializes the URL for the Knowledge Capture API.
        /// </summary>
        public string KnowledgeCaptureApiUrl { get; init; } = string.Empty;

        /// <summary>
        /// Gets or sets the drive ID for the Knowledge Capture API.
        /// </summary>
        public string KnowledgeCaptureDriveId { get; set; } = string.Empty;
    }
}
