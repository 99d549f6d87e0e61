using CommunityToolkit.Mvvm.Messaging;

namespace Selrodex.UnifiedClient.Services;

public class MessengerService : IMessengerService
{
    private readonly WeakReferenceMessenger messenger = new WeakReferenceMessenger();
    private readonly Dictionary<Type, object> messageHistory = new Dictionary<Type, object>();
    private readonly Dictionary<Type, object> messageTokens = new Dictionary<Type, object>();

    public bool IsRegistered<TMessage, TToken>(object recipient, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        return messenger.IsRegistered<TMessage, TToken>(recipient, token);
    }

    public void Register<TRecipient, TMessage, TToken>(TRecipient recipient, TToken token, MessageHandler<TRecipient, TMessage> handler)
        where TRecipient : class
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        messenger.Register(recipient, token, handler);

        // Handle our catch-up logic for registering late
        // This ensures we catch the last message sent
        TMessage message = GetLast<TMessage>();

        if (message != null && handler != null
            && messageTokens.TryGetValue(typeof(TMessage), out var lastToken)
            && lastToken is TToken sentToken && sentToken.Equals(token))
        {
            handler(recipient, message);
        }
    }

    public void UnregisterAll<TToken>(object recipient, TToken token)
        where TToken : IEquatable<TToken>
    {
        messenger.UnregisterAll(recipient, token);
    }

    public void UnregisterAll(object recipient)
    {
        messenger.UnregisterAll(recipient);
    }

    public void Unregister<TMessage, TToken>(object recipient, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        messenger.Unregister<TMessage, TToken>(recipient, token);
    }

    public TMessage Send<TMessage, TToken>(TMessage message, TToken token)
        where TMessage : class
        where TToken : IEquatable<TToken>
    {
        // Track our latest messages so we can support registering after messages are sent
        messageHistory[message.GetType()] = message;
        messageTokens[message.GetType()] = token;
        return messenger.Send(message, token);
    }

    public void Cleanup()
    {
        // Clear the message history as we're losing subscribers
        // We could potentially delegate what to keep but this matches the behaviour of the messenger
        // See https://github.com/CommunityToolkit/dotnet/issues/409
        // Addressed in beta of the toolkit but no official release at time of writing
        messageHistory.Clear();
        messenger.Cleanup();
    }

    public void Reset()
    {
        // Clear the message history as we're losing subscribers
        // We could potentially delegate what to keep but this matches the behaviour of the messenger
        messageHistory.Clear();
        messenger.Reset();
    }

    public TMessage GetLast<TMessage>()
        where TMessage : class
    {
        // Check our latest message from the history
        if (messageHistory.TryGetValue(typeof(TMessage), out var message))
        {
            return message as TMessage;
        }

        // No message found so return null
        return null;
    }
}
