using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ImageCaptureMessageType
    {
        ImageCaptured,
        ImageCapturedForCV,
        RemoteImageCaptureRequested,
        RemoteImageCaptureFailed,
        ImageCaptureRequestingLocation
    }
}
