/*
 * Message that carries only a report generation event type, set at construction.
 */
namespace Selrodex.UnifiedClient.Services.Messages;

public class ReportGenerationMessage
{
    public ReportGenerationMessage(ReportGenerationMessageType type)
    {
        Type = type;
    }

    public ReportGenerationMessageType Type { get; }
}
