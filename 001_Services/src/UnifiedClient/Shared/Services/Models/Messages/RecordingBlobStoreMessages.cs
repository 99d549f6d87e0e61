/*
 * Message type marking that the recording blob object store database was created.
 */
using Selrodex.UnifiedClient.Services.Models;


namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum RecordingBlobObjectStoreMessageType
    {
        DbCreated
    }
}
