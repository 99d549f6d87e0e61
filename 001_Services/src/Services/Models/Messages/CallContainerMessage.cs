/*
 * Pairs a message type with an optional shared map container, which is null when not passed; both
 * are read-only after construction.
 */
using Selrodex.UnifiedClient.Services.Call;

namespace Selrodex.UnifiedClient.Services.Messages
{
    public class CallContainerMessage
    {
        public CallContainerMessage(CallContainerMessageType type, ICallSharedMapContainer? container = null)
        {
            Type = type;
            Container = container;
        }

        public CallContainerMessageType Type { get; }
        public ICallSharedMapContainer? Container { get; }
    }
}
