/*
 * Outcome of a file info lookup carrying name, size and a delegated-token flag. IsSuccess depends
 * only on ResultCode.
 */
namespace Selrodex.UnifiedClient.Services.Models.Graph;

public class GraphFileInfoResult
{
    public GraphFileInfoResultCode ResultCode { get; set; }

    public string FileName { get; set; } = string.Empty;

    public long FileSize { get; set; } = 0;

    public bool WithDelegatedToken { get; set; } = false;

    public bool IsSuccess => ResultCode == GraphFileInfoResultCode.Success;
}
