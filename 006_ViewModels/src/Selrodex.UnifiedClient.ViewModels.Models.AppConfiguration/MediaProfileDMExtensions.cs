using Selrodex.UnifiedClient.ViewModels.Models.Call;

namespace Selrodex.UnifiedClient.ViewModels.Models.AppConfiguration;

public static class MediaProfileDMExtensions
{
    /// <summary>The send constraints of a media profile; a limit of 0 or none (the Auto profile) leaves that range open. The bit rate goes from kbps to bits per second.</summary>
    public static VideoSendConstraints VideoSendConstraints(this MediaProfileDM mediaProfile) => new(
        new MediaConstraintRange(mediaProfile.MaxHeight > 0 ? mediaProfile.MaxHeight : null),
        new MediaConstraintRange(mediaProfile.MaxFrameRate > 0 ? mediaProfile.MaxFrameRate : null),
        new MediaConstraintRange(mediaProfile.MaxBitRate > 0 ? mediaProfile.MaxBitRate * 1000 : null));
}
