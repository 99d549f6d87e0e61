/*
 * Holds two flags, Left and Right, describing scroll limits.
 */
namespace Selrodex.UnifiedClient.SharedUI.Shared;

public class ScrollLimits
{
    public bool Left { get; set; }
    public bool Right { get; set; }
}
