using Selrodex.UnifiedClient.Utility.Messaging;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ChatServiceMessageType
    {
        ReadyForUse
    }
}
