/*
 * Reports the flashlight state and whether the local camera supports it.
 */
namespace Selrodex.UnifiedClient.Services.Models.Call;

public record LocalVideoStreamInfo(bool IsFlashlightEnabled, bool IsFlashlightSupported);
