/*
 * Contract for a canvas-backed raw media stream. InitializeAsync sets its size and optional frame
 * rate, the Put and Draw methods paint the canvas, and CloseAsync ends the stream.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IRawMediaStream
{
    Task InitializeAsync(int width, int height, int? fps = null);

    Task CloseAsync();

    Task DrawRandomRectOnCanvasAsync(bool requestFrame = false);

    Task PutImageDataOnCanvasAsync(byte[] byteArray, int width = -1, int height = -1, bool requestFrame = false);

    Task PutImageOnCanvasAsync(string imageid, int maxwidth, int maxheight, bool requestFrame = false);

    Task UpdateCanvasSizeAsync(int width, int height, bool requestFrame = false);
}
