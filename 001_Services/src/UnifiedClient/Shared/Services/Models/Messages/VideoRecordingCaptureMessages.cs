using Selrodex.UnifiedClient.Services.Models.Call;
using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum VideoRecordingCaptureMessageType
    {
        VideoRecordingCaptured
    }
}
