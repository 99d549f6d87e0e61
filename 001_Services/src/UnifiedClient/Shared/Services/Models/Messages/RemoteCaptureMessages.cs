/*
 * Message types that follow a remote capture through capture, upload, failure, completion and
 * location prompts.
 */
using Selrodex.UnifiedClient.Services.Models;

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
