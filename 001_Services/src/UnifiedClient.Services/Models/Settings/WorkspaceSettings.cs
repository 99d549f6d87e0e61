using System.Xml.Serialization;
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents settings for a workspace.
    /// </summary>
    public class WorkspaceSettings
    {
        /// <summary>
        /// Gets or initializes the URL for the workspace.
        /// </summary>
        [XmlElement("url")]
        public string Url { get; init; } = string.Empty;
    }
}
