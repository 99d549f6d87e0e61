using System;
using Microsoft.Extensions.Configuration;

namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents the settings for the usage analytics service.
    /// </summary>
    public class UsageAnalyticsServiceSettings
    {
        /// <summary>
        /// Gets or sets the Pendo key.
        /// </summary>
        public virtual string PendoKey { get; init; } = string.Empty;

        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        public string Environment { get; init; } = string.Empty;
    }
}
