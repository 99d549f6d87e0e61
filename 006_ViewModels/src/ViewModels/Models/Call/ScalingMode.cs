namespace Selrodex.UnifiedClient.ViewModels.Models.Call;

public enum ScalingMode
{
    /// <summary>
    /// The scaling mode that stretches the spotlight image to the mediaElement's size
    /// </summary>
    Stretch,

    /// <summary>
    /// The scaling mode that crops the image to fit the mediaElement's size, maintaining the aspect ratio
    /// </summary>
    Crop,

    /// <summary>
    /// The scaling mode that displays the image as pillarboxed, maintaining aspect ratio
    /// </summary>
    Fit
}
