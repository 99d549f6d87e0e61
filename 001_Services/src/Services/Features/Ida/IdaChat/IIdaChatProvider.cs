/*
 * Chat provider contract for listing threads, creating a thread by topic, reading and clearing a
 * thread's messages, and sending a message with optional request settings; every call accepts a
 * cancellation token.
 */
using Selrodex.UnifiedClient.Services.Models.Ida;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Selrodex.UnifiedClient.Services;

public interface IIdaChatProvider
{
    public const string APIName = "IDA_API";

    Task<IList<IdaChatMessageDto>> GetChatMessages(string chatId, CancellationToken cancellationToken);

    Task<IList<IdaChatThread>> GetAllChatsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// The result is nullable, so creation can yield no thread.
    /// </summary>
    Task<IdaChatThread?> CreateChatThreadAsync(string topic, CancellationToken cancellationToken);

    Task<bool> ClearChatMessagesAsync(string chatThreadId, CancellationToken cancellationToken);
    Task<IdaAskResult> SendChatMessageAsync(
        string message, string userName, string chatId,
        IdaRequestSettings? requestSettings,
        CancellationToken cancellationToken);
}
