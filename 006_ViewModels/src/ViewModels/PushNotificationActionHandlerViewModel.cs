/*
 * Turns chat-service notifications about opening a chat from a push notification into a
 * thread-navigation event for the view. It also exposes a command that asks the call service to
 * raise the in-call chat request. Both notification codes take one path and differ only in the
 * ForActiveCall flag.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Selrodex.UnifiedClient.PlatformInterfaces.Models.PushNotification;
using Selrodex.UnifiedClient.Services;
using Selrodex.UnifiedClient.Utility.Notification;

namespace Selrodex.UnifiedClient.ViewModels;
internal partial class PushNotificationActionHandlerViewModel : ViewModelBase, IPushNotificationActionHandlerViewModel
{
    private readonly IChatService _chatService;
    private readonly ICallService _callService;

    public event EventHandler<ChatGoToThreadActionEventArgs>? ChatGoToThreadActionEventHandler;

    public PushNotificationActionHandlerViewModel(IChatService chatService, ICallService callService)
    {
        _chatService = chatService;
        _callService = callService;

        _chatService.NotificationRaised += HandleChatServiceNotificationRaised;
    }

    [RelayCommand]
    public void RaiseOpenChatInCallFromNotification()
    {
        _callService.RaiseOpenChatInCallFromNotification();
    }

    private void HandleChatServiceNotificationRaised(NotificationArgs<ChatNotificationCode, object> args)
    {
        switch (args.Code)
        {
            case ChatNotificationCode.RaiseOpenChatInCallFromNotification:
            case ChatNotificationCode.RaiseGoToChatThreadFromNotification:
                // A payload that is not a ChatPushNotificationContext, or that has a null or empty
                // thread id, is dropped without raising the event.
                if (args.Payload is ChatPushNotificationContext payload &&
                   !string.IsNullOrEmpty(payload.ChatThreadId))
                {
                    // For example, RaiseGoToChatThreadFromNotification with a thread id gives
                    // ForActiveCall false, while the in-call code gives true.
                    bool forActiveCall = args.Code == ChatNotificationCode.RaiseOpenChatInCallFromNotification;
                    ChatGoToThreadActionEventHandler?.Invoke(this, new ChatGoToThreadActionEventArgs(payload.ChatThreadId, forActiveCall));
                }
                break;
            default:
                break;
        }
    }
}

public record ChatGoToThreadActionEventArgs(string ChatThreadId, bool ForActiveCall);
