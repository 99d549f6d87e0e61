/*
 * Update outcome with the resulting DriveItem, which may be null. IsSuccess checks only
 * ResultCode.
 */
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class GraphUpdateResult
{
    public GraphUpdateResultCode ResultCode { get; set; }

    public DriveItem? DriveItem { get; set; }

    public bool IsSuccess => ResultCode == GraphUpdateResultCode.Success;
}
