/*
 * Chat notification codes, also raised by IAskIdaService; values run from 0 to 12.
 */
namespace Selrodex.UnifiedClient.Services;

public enum ChatNotificationCode
{
    InitializationError,
    InvalidParameters,
    InvalidState,
    InvalidUserid,
    ChatThreadNotFound,
    ErrorDeletingThread,
    ForegroundReceiveCall,
    ForegroundSendCall,
    IdaChatResponseUnavailable,
    IdaChatResponseUnavailableError,
    IdaChatThreadNotFound,
    ChatMessageFromPushNotificationForActiveCallChatThread,
    ChatMessageFromPushNotificationForInactiveCallChatThread,
    /// <summary>
    /// These are aliases: this one equals the inactive-thread code (12) and the next equals the
    /// active-thread code (11), so a switch cannot list both names of a pair.
    /// </summary>
    RaiseGoToChatThreadFromNotification = ChatMessageFromPushNotificationForInactiveCallChatThread,
    RaiseOpenChatInCallFromNotification = ChatMessageFromPushNotificationForActiveCallChatThread,
}
