namespace Selrodex.UnifiedClient.SharedUI.Components.Canvas;

/// <summary>Pointer position that the canvas helper module reports for a canvas event.</summary>
public class CanvasMouseArgs
{
    public double ClientX { get; set; }
    public double ClientY { get; set; }
}
