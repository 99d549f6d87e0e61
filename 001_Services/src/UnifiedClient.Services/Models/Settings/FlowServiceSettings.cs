using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for the Flow service.
    /// </summary>
    public class FlowServiceSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the Jobs API.
        /// </summary>
        public string JobsApiUrl { get; init; } = string.Empty;

        /// <summary>
        /// Gets or initializes the URL for the User API.
        /// </summary>
        public string UserApiUrl { get; init; } = string.Empty;

        /// <summary>
        /// Gets or initializes the URL for the Workflow API.
        /// </summary>
        public string WorkflowApiUrl { get; init; } = string.Empty;
    }
}
