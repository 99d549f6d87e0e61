/*
 * Holds the visible flag, MudBlazor severity and text of one alert: NotificationRaisedHandler
 * fills all three from a raised notification, and Reset returns them to hidden, empty and Normal.
 */
using Selrodex.UnifiedClient.Utility.Notification;
using MudBlazor;

namespace Selrodex.UnifiedClient.SharedUI.Components;

public class AlertNotificationHelper
{
    public bool Visible { get; set; }

    public Severity Severity { get; set; }

    public string Text { get; set; } = string.Empty;

    public void NotificationRaisedHandler<TCode, TPayload>(NotificationArgs<TCode, TPayload> args) where TCode : Enum where TPayload : class
    {
        Visible = true;
        // The notification's severity becomes a MudBlazor Severity through a plain enum cast, so
        // the two must agree value by value.
        Severity = (Severity)args.Severity;
        Text = args.Message;
    }

    public void Reset()
    {
        Visible = false;
        Text = string.Empty;
        Severity = Severity.Normal;
    }
}
