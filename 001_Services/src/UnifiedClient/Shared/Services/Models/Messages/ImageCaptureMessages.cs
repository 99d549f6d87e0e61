/*
 * Message types for image capture, keeping captures meant for computer vision or message text
 * apart from ordinary ones, plus remote capture and location prompts.
 */
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ImageCaptureMessageType
    {
        ImageCaptured,
        ImageCapturedForCV,
        RemoteImageCaptureRequested,
        RemoteImageCaptureFailed,
        ImageCaptureRequestingLocation,
        ImageCapturedForMessageText
    }
}
