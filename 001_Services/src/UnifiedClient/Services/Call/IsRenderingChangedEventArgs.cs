/*
 * Event arguments that hold the new rendering state as a read-only flag.
 */
namespace Selrodex.UnifiedClient.Services;

public class IsRenderingChangedEventArgs : EventArgs
{
    public readonly bool IsRendering;

    public IsRenderingChangedEventArgs(bool isRendering)
    {
        IsRendering = isRendering;
    }
}
