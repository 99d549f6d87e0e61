/*
 * Upload outcome with the uploaded DriveItem, which may be null. IsSuccess checks only ResultCode.
 */
using Microsoft.Graph;

namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class GraphUploadResult
{
    public GraphUploadResultCode ResultCode { get; set; }

    public DriveItem? DriveItem { get; set; }

    public bool IsSuccess => ResultCode == GraphUploadResultCode.Success;
}
