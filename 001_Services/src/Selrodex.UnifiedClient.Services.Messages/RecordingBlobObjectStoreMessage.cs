/*
 * Message that carries only a recording blob store event type, fixed at construction.
 */
namespace Selrodex.UnifiedClient.Services.Messages;

public class RecordingBlobObjectStoreMessage
{
    public RecordingBlobObjectStoreMessage(RecordingBlobObjectStoreMessageType type)
    {
        Type = type;
    }

    public RecordingBlobObjectStoreMessageType Type { get; }
}
