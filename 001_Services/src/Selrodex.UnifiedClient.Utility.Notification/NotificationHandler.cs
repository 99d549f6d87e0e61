/*
 * Signature of the handlers that NotificationRaised and Raised call.
 */
namespace Selrodex.UnifiedClient.Utility.Notification;

public delegate void NotificationHandler<TCode, TPayload>(NotificationArgs<TCode, TPayload> args)
    where TCode : Enum
    where TPayload : class;
