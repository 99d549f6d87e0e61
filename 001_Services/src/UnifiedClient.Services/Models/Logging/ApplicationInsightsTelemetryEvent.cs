namespace Selrodex.UnifiedClient.Services.Models.Logging
{
    /// <summary>
    /// Represents a telemetry event for logging critical information in the Application Insights workflow.
    /// </summary>
    public class ApplicationInsightsTelemetryEvent
    {
        /// <summary>
        /// Gets the event message as a string.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the severity level of the event.
        /// </summary>
        public ApplicationInsightsSeverityLevel SeverityLevel { get; set; }
    }
}
