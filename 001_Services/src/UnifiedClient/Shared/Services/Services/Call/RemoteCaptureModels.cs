/*
 * Message types sent over the remote capture data channel: snapshot progress and failure steps,
 * plus a capabilities request and its response.
 */
using Selrodex.UnifiedClient.Services.Services;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Services.Call
{
    public enum RemoteCaptureDataChannelMessageType
    {
        Unknown,
        SnapshotRequested,
        SnapshotCapturing,
        SnapshotPromptingForLocation,
        SnapshotUploading,
        SnapshotCompleted,
        SnapshotCaptureFailed,
        SnapshotUploadFailed,
        CapabilitiesRequest,
        CapabilitiesResponse
    }
}
