/*
 * Extends the toolkit IMessenger with GetLast, which returns the latest message of a class type.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Selrodex.UnifiedClient.Services
{
    public interface IMessengerService : IMessenger
    {
        TMessage GetLast<TMessage>() where TMessage : class;
    }
}
