/*
 * Builds notification args through the static CreateArgs and raises them on Raised; every severity
 * shortcut funnels into Raise with a fixed NotificationSeverity. The context overloads put one
 * object in two places where it fits. A payload that is an exception also becomes the exception,
 * and an exception that is a TPayload also becomes the payload.
 */
namespace Selrodex.UnifiedClient.Utility.Notification;

/// <summary>Creates notifications and hands them to the subscribers of <see cref="Raised"/>.</summary>
public class NotificationHelper<TCode, TPayload>
    where TCode : Enum
    where TPayload : class
{
    public event NotificationHandler<TCode, TPayload>? Raised;

    public void Raise(NotificationSeverity severity, TCode code, string? message = null, TPayload? payload = null, Exception? exception = null)
    {
        // With no subscribers, the null-conditional call skips evaluating its argument, so no args
        // are built.
        Raised?.Invoke(NotificationHelper.CreateArgs(severity, code, message, payload, exception));
    }

    public void RaiseError(TCode code, string? message = null, TPayload? payload = null, Exception? exception = null) => Raise(NotificationSeverity.Error, code, message, payload, exception);

    /// <summary>
    /// When the payload is an exception, its message also becomes the notification's message.
    /// </summary>
    public void RaiseError(TCode code, TPayload? context) => Raise(NotificationSeverity.Error, code, null, context, context as Exception);

    /// <summary>
    /// If the exception is not a TPayload, the payload is null.
    /// </summary>
    public void RaiseError(TCode code, Exception ex) => Raise(NotificationSeverity.Error, code, null, ex as TPayload, ex);

    public void RaiseWarning(TCode code, string? message = null, TPayload? payload = null, Exception? exception = null) => Raise(NotificationSeverity.Warning, code, message, payload, exception);

    public void RaiseWarning(TCode code, TPayload? context) => Raise(NotificationSeverity.Warning, code, null, context, context as Exception);

    /// <summary>
    /// The Info, Normal and Success shortcuts never attach an exception.
    /// </summary>
    public void RaiseInfo(TCode code, string? message = null, TPayload? payload = null) => Raise(NotificationSeverity.Info, code, message, payload);

    public void RaiseInfo(TCode code, TPayload? context) => Raise(NotificationSeverity.Info, code, null, context);

    public void RaiseNormal(TCode code, string? message = null, TPayload? payload = null) => Raise(NotificationSeverity.Normal, code, message, payload);

    public void RaiseNormal(TCode code, TPayload? context) => Raise(NotificationSeverity.Normal, code, null, context);

    public void RaiseSuccess(TCode code, string? message = null, TPayload? payload = null) => Raise(NotificationSeverity.Success, code, message, payload);

    public void RaiseSuccess(TCode code, TPayload? context) => Raise(NotificationSeverity.Success, code, null, context);
}

/// <summary>Building blocks shared by every <see cref="NotificationHelper{TCode, TPayload}"/>.</summary>
public static class NotificationHelper
{
    public static NotificationArgs<TCode, TPayload> CreateArgs<TCode, TPayload>(NotificationSeverity severity, TCode code, string? message, TPayload? payload, Exception? exception)
        where TCode : Enum
        where TPayload : class
    {
        return new NotificationArgs<TCode, TPayload>(severity, code, message, payload, exception);
    }
}
