
/*
 * Single message type marking a chat service as ready for use.
 */
namespace Selrodex.UnifiedClient.Services.Messages
{
    public enum ChatServiceMessageType
    {
        ReadyForUse
    }
}
