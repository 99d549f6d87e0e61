/*
 * Message types for a report generation starting, finishing or failing.
 */
using Selrodex.UnifiedClient.Services.Models;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ReportGenerationMessageType
    {
        ReportStarted,
        ReportFinished,
        ReportError
    }
}
