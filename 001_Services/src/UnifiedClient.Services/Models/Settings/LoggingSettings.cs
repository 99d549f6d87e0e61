namespace Selrodex.UnifiedClient.Services.Models.Settings
{
    /// <summary>
    /// Represents logging settings, including log levels and potential integrations with logging services.
    /// </summary>
    public class LoggingSettings
    {
        /// <summary>
        /// Gets initialized instance of <see cref="ApplicationInsightsSettings"/> that holds the Application Insights configuration.
        /// This can determine whether the integration is enabled, its endpoint, and other relevant configurations.
        /// </summary>
        public ApplicationInsightsSettings ApplicationInsights { get; init; } = new();

        /// <summary>
        /// Gets initialized log levels, order corresponds to <see cref="LogLevel"/>.
        /// </summary>
        public Dictionary<string, string> LogLevel { get; init; } = new();
    }
}
