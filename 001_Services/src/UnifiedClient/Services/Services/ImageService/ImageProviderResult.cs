/*
 * Holds one image lookup's outcome: a result code plus either a URL or a base64 data URL.
 */
namespace Selrodex.UnifiedClient.Services;

public class ImageProviderResult
{
    public ImageProviderResultCode ResultCode { get; set; }
    public string? ImageUrl { get; set; }
    public string? ImageBase64 { get; set; }
    public bool IsSuccess { get { return ResultCode == ImageProviderResultCode.Success; } }

    public ImageProviderResult() { }
}
