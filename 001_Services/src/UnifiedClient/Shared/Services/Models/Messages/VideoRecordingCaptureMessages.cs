/*
 * Message type raised once a video recording has been captured.
 */
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum VideoRecordingCaptureMessageType
    {
        VideoRecordingCaptured
    }
}
