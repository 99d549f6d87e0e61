using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Utility.Messaging;


namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum RecordingBlobObjectStoreMessageType
    {
        DbCreated
    }
}
