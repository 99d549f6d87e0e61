/*
 * Delete outcome; IsSuccess is true only for the Success result code.
 */
namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class GraphDeleteResult
{
    public GraphDeleteResultCode ResultCode { get; set; }

    public bool IsSuccess => ResultCode == GraphDeleteResultCode.Success;
}
