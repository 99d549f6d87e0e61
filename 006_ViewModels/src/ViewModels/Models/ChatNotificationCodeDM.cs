/*
 * Chat notification codes for setup, contact, parameter and state errors, thread failures, jumping
 * to a message date, and push messages for call chats.
 */
namespace Selrodex.UnifiedClient.ViewModels.Models;

public enum ChatNotificationCodeDM
{
    InitializationError,
    UnknownContact,
    InvalidParameters,
    InvalidState,
    InvalidUserid,
    ErrorDeletingThread,
    IdaChatResponseUnavailableError,
    IdaChatThreadNotFound,
    GoToMessageDate,
    ChatMessageFromPushNotificationForInactiveCallChatThread,
    ChatMessageFromPushNotificationForActiveCallChatThread,
}
