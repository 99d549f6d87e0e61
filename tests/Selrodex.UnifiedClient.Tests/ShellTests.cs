/*
 * Checks that a chat push notification, decoded from its JSON context and passed to the
 * notification service, reaches the action handler view model. It must arrive as a go-to-thread
 * event carrying the payload's thread id.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Shared;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Selrodex.UnifiedClient.ViewModels;

namespace Selrodex.UnifiedClient.Tests;

/// <summary>A chat push notification opened in the browser leads the action handler to that chat.</summary>
[Collection("app")]
public class ShellTests(AppHost app)
{
    [Fact]
    public async Task ChatPushNotificationGoesToItsThread()
    {
        var handler = app.Get<IPushNotificationActionHandlerViewModel>();
        var opened = new TaskCompletionSource<ChatGoToThreadActionEventArgs>();
        // The handler is attached before the notification is handled so the event can't be missed,
        // and TrySetResult keeps a second raise from throwing.
        handler.ChatGoToThreadActionEventHandler += (_, e) => opened.TrySetResult(e);

        var context = PushNotificationHelper.DeserializeContext("""{"type":"chat","action":"NewMessagesReceived","chatThreadId":"thread-from-push"}""");
        await app.Get<IPushNotificationService>().HandlePushNotification(context!);

        // Bounds the wait to five seconds, failing with a timeout if the event never fires.
        var args = await opened.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("thread-from-push", args.ChatThreadId);
        // A new-message notification is not tied to an active call.
        Assert.False(args.ForActiveCall);
    }
}
