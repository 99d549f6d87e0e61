/*
 * Carries a ClosedCaptionsReceivedInfo to closed-captions event handlers; the field is set once,
 * in the constructor.
 */
using Selrodex.UnifiedClient.Services.Models.Call;

namespace Selrodex.UnifiedClient.Services;

public class ClosedCaptionsReceivedEventArgs : EventArgs
{
    public readonly ClosedCaptionsReceivedInfo ClosedCaptionsReceivedInfo;

    public ClosedCaptionsReceivedEventArgs(ClosedCaptionsReceivedInfo closedCaptionsReceivedInfo)
    {
        ClosedCaptionsReceivedInfo = closedCaptionsReceivedInfo;
    }
}
