/*
 * Carries one notification from raiser to handlers; the typed subclass stores its payload in the
 * untyped base and casts it back on read.
 */
namespace Selrodex.UnifiedClient.Utility.Notification;

/// <summary>A raised notification: its code, severity, message and payload.</summary>
public class NotificationArgs<TCode> : EventArgs
    where TCode : Enum
{
    public NotificationArgs(NotificationSeverity severity, TCode code, string? message = null, object? payload = null, Exception? exception = null)
    {
        Severity = severity;
        Code = code;
        Payload = payload;
        Exception = exception;
        // Message is never null: an explicit message wins, then the exception's message, then an
        // empty string.
        Message = message ?? exception?.Message ?? string.Empty;
    }

    public object? Payload { get; }

    public NotificationSeverity Severity { get; }

    public TCode Code { get; }

    public string Message { get; }

    public Exception? Exception { get; }
}

/// <summary>A raised notification whose payload has a known type.</summary>
public class NotificationArgs<TCode, TPayload> : NotificationArgs<TCode>
    where TCode : Enum
    where TPayload : class
{
    public NotificationArgs(NotificationSeverity severity, TCode code, string? message = null, TPayload? payload = null, Exception? exception = null)
        : base(severity, code, message, payload, exception)
    {
    }

    /// <summary>
    /// The cast holds because the only constructor takes a TPayload; this hides the base property
    /// rather than overriding it.
    /// </summary>
    public new TPayload? Payload => (TPayload?)base.Payload;
}
