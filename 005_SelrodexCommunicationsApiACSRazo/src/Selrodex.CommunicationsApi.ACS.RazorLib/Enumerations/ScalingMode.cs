/*
 * How video is fitted to its view: stretched, cropped or fit.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public enum ScalingMode
{
    Stretch,
    Crop,
    Fit
}
