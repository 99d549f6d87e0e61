using Azure.Communication.Chat;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.Services.Models.Chat;
using Selrodex.UnifiedClient.Utility.Notification;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.Services;

public interface IChatService : IServiceBase<ChatNotificationCode>, INotifyPropertyChanged
{
    ChatServiceState State { get; }

    string Name { get; set; }

    /// <summary>
    /// The API Version retreived from ACS
    /// </summary>
    string ChatApiVersion { get; }

    /// <summary>
    /// Id of local ACS User.
    /// </summary>
    string AcsUserId { get; }

    /// <summary>
    /// Id of the active chat thread.
    /// </summary>
    string ChatThreadId { get; }

    /// <summary>
    /// The Topic of the active Chat Thread.
    /// </summary>
    string ChatThreadTopic { get; set; }

    /// <summary>
    /// Collection of chat messages for the active chat thread.
    /// </summary>
    List<ChatMessage> ChatMessages { get; }

    /// <summary>
    /// Collection of local chat threads.
    /// </summary>
    List<ChatThread> ChatThreads { get; }

    /// <summary>
    /// Id of the chat thread that the local user coordinator most recently received a new message in.
    /// </summary>
    string MostRecentChatThreadId { get; }

    /// <summary>
    /// The total count of new (ie. unread) messages in all chat threads.
    /// </summary>
    int TotalNewMessageCount { get; }

    /// <summary>
    /// List of participants in the active chat.
    /// </summary>
    List<ChatParticipant> ParticipantList { get; }

    /// <summary>
    /// Send a chat message to a specific chat thread.
    /// </summary>
    /// <param name="chatThreadId">The id of the chat thread to send the chat message to</param>
    /// <param name="messageToSend">The local user's message to send</param>
    /// <returns>True if the was sent without error.</returns>
    Task<bool> SendChatMessageAsync(string chatThreadId, string messageToSend);

    /// <summary>
    /// Saves a chat message that hasn't been sent.
    /// </summary>
    /// <param name="chatThreadId">The id of the chat thread to save the chat message for</param>
    /// <param name="draftMessage">The message the user started typing</param>
    /// <returns>True if the draft was saved.</returns>
    bool SaveDraftChatMessage(string chatThreadId, string draftMessage);

    /// <summary>
    /// Returns a chat message that was previously saved but not sent. Returns null if no message was saved.
    /// </summary>
    /// <param name="chatThreadId">The id of the chat thread to save the chat message for</param>
    /// <returns></returns>
    string GetDraftChatMessage(string chatThreadId);

    /// <summary>
    /// Start a call chat with multiple users.
    /// </summary>
    /// <param name="topic">The topic of the chat</param>
    /// <param name="acsUserIds">List of acs user Ids to add to the chat</param>
    /// <param name="activateChat">Whether or not to activate the chat threads (parameter is primarily used by utilities that pre-populate chat threads)</param>
    /// <returns>The chat thread Id if the call started successfully.</returns>
    Task<string> StartChatWithUsersAsync(string topic, List<string> acsUserIds, bool activateChat = true);

    /// <summary>
    /// Start a chat with an existing chat thread.
    /// </summary>
    /// <param name="threadId">The chat thread Id</param>
    /// <returns>The chat thread Id if the chat started successfully.</returns>
    Task<string> StartChatWithThreadIdAsync(string threadId);

    /// <summary>
    /// Start the chat of the current call.
    /// </summary>
    /// <param name="topic">The topic of the chat</param>
    /// <param name="activateChat">Whether or not to activate the chat thread</param>
    /// <returns>The chat thread Id if the chat started successfully.</returns>
    Task<string> StartCallChatAsync(string topic, bool activateChat);

    Task<string> GetCurrentCallChatThreadIdAsync(string topic);

    Task InactivateCurrentChatAsync();

    /// <summary>
    /// Delete a threadId (stops communication but still keeps messages for admin purposes).
    /// </summary>
    /// <param name="threadId">The chat thread Id.</param>
    /// <returns></returns>
    Task DeleteChatWithThreadIdAsync(string threadId);

    /// <summary>
    /// Add participants that already have an access token to a chat thread.
    /// </summary>
    /// <param name="acsUserIds">The ACS user Ids.</param>
    /// <param name="chatThreadId">The thread to add them to (if empty or null, I will add them to the active chat thread).</param>
    /// <param name="shareHistoryTime">The share history time (if empty it is from epoch start).</param>
    /// <returns></returns>
    Task<string> AddParticipantsToChatAsync(List<string> acsUserIds, string chatThreadId, DateTimeOffset shareHistoryTime);
    
    /// <summary>
    /// Gets the next page of chat messages from ACS using pagination.
    /// </summary>
    /// <returns>True if there was a next page</returns>
    Task<bool> GetPreviousPageOfChatMessagesForChatAsync(string chatThreadId);

    /// <summary>
    /// Gets chat messages the first page of chat messages from ACS using pagination.
    /// </summary>
    /// <returns>True if there was a next page</returns>
    Task<bool> GetChatMessagesForChatAsync(string chatThreadId, DateTimeOffset date);
}
