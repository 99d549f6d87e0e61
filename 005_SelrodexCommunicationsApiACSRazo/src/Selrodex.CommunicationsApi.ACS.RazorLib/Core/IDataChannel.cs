namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IDataChannel
{
    event EventHandler<DataChannelMessageReadyEventArgs> MessageReady;
    
    void RegisterMessageReadyEventHandlerForChannelId(int channelId, EventHandler<DataChannelMessageReadyEventArgs> handler);

    void UnregisterMessageReadyEventHandlerForChannelId(int channelId, EventHandler<DataChannelMessageReadyEventArgs> handler);

    /// <summary>
    /// Send message to recipient(s). 
    /// Register with javascript call.on("dataChannelMessageReceived", f) (typically done in Call.cs) to receive messages.
    /// If you want to send to a specific recipient and don't care who it comes from, then use the signature that accepts CommunicationIdentifiers.
    /// If you want to send to everyone except yourself and don't care who it comes from, then just send the message.
    /// </summary>
    Task SendMessageAsync(int channelId, string message);

    /// <param name="userIds">
    /// If a non-empty list is passed,
    /// only this subset of participants will receive the messages in the call. 
    /// Note that this parameter will only filter messages sent by a given client,
    /// it is possible for clients to filter messages sent by receivers as well.
    /// If no argument is passed, all participants (except the local participant) will receive all messages sent within the call.
    /// </param>
    Task SetParticipantsAsync(int channelId, CommunicationIdentifier[] userIds);
}
