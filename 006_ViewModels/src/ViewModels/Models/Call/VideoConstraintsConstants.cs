/*
 * Unit suffixes for video constraints; 720 plus ResolutionUnit reads 720p.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public static class VideoConstraintsConstants
{
    public const string ResolutionUnit = "p";
    public const string FrameRateUnit = "fps";
    public const string BitRateUnit = "kbps";
}
