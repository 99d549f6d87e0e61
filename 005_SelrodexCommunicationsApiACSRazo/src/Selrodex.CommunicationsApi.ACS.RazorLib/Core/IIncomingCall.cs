/*
 * A pending incoming call. It can be rejected, or accepted with an optional video device and mute
 * flag, which returns the resulting call.
 */
namespace Selrodex.CommunicationsApi.ACS.RazorLib;

public interface IIncomingCall
{
    string CallerId { get; }
    string CallerName { get; }
    string Id { get; }

    event EventHandler<CallEndedEventArgs> CallEnded;

    Task<ICall> AcceptAsync(
        VideoDeviceInfo? videoDeviceInfo = null,
        bool muted = false);

    Task RejectAsync();
}
