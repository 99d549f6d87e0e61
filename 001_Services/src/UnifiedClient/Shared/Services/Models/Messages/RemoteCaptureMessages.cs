using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum RemoteCaptureMessageType
    {
        Captured,
        Uploaded,
        CaptureFailed,
        UploadFailed,
        Complete,
        PromptingForLocation
    }
}
