using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Reports;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ReportGenerationMessageType
    {
        ReportStarted,
        ReportFinished,
        ReportError
    }
}
