/*
 * Holds one captured frame's image bytes with its width and height, all fixed at construction; the
 * array is kept as passed, not copied.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces.Models.ScreenCapture;

/// <summary>One captured frame of the screen.</summary>
public class ScreenCaptureImage
{
    public ScreenCaptureImage(byte[] imageData, int width, int height)
    {
        ImageData = imageData;
        Width = width;
        Height = height;
    }

    public byte[] ImageData { get; }

    public int Width { get; }

    public int Height { get; }
}
