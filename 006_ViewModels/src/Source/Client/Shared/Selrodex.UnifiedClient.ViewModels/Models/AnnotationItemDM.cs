/*
 * Holds a single annotation: its type, color, ordered points, text used by Text annotations, and
 * an identifying Guid. The copy constructor gives the copy its own point list but keeps the same
 * Guid and text. ToString writes the type, then each point, then the text for Text items. For
 * example, a Text item at (10, 20) with "hi" gives "Text: 10,20 hi".
 */
using System.Drawing;
using System.Text;

namespace Selrodex.UnifiedClient.ViewModels.Models;

public class AnnotationItemDM
{    
    public AnnotationTypeDM Type { get; set; }
    public List<PointF> Points { get; set; } = new();
    public Color Color { get; set; }
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Each new instance gets a fresh Guid unless a copy or a setter overwrites it.
    /// </summary>
    public Guid Guid { get; set; } = Guid.NewGuid();

    public AnnotationItemDM() { }
    public AnnotationItemDM(AnnotationTypeDM type, Color color, List<PointF>? points = null)
    {
        Type = type;
        Color = color;
        if (points != null)
        {
            Points.AddRange(points);
        }
    }
    /// <summary>
    /// PointF is a struct, so AddRange copies the values, and later edits to the source list do not
    /// affect the copy.
    /// </summary>
    public AnnotationItemDM(AnnotationItemDM item)
    : this(item.Type, item.Color, item.Points)
    {
        Guid = item.Guid;
        Text = item.Text;
    }
    public override string ToString()
    {
        StringBuilder builder = new(Type.ToString() + ":");
        foreach (PointF point in Points)
        {
            builder.Append($" {point.X},{point.Y}");
        }
        if (Type == AnnotationTypeDM.Text)
        {
            builder.Append(" " + Text);
        }
        return builder.ToString();
    }
}
