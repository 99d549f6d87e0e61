/*
 * Styles of a circular button, in toolbar or overlay variants.
 */
namespace Selrodex.UnifiedClient.SharedUI.Shared;

public enum CircularButtonType
{
    Toolbar,
    ToolbarRed,
    ToolbarGreen,
    ToolbarRecord,
    Overlay,
    OverlayRecord
}
