/*
 * Message about a remote capture: the type is fixed at construction, while the drive id, image
 * address, file name, location and vision analysis are optional init-only details.
 */
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.Services.Models.AI.ComputerVision;

namespace Selrodex.UnifiedClient.Services.Messages;

public class RemoteCaptureMessage
{
    public RemoteCaptureMessage(RemoteCaptureMessageType type)
    {
        Type = type;
    }

    public RemoteCaptureMessageType Type { get; }

    public string DriveId { get; init; } = string.Empty;

    public string? ImageUrl { get; init; }

    public string FileName { get; init; } = string.Empty;

    public GeoCoordinate? Location { get; init; }

    public CVAnalysis? Analysis { get; init; }
}
