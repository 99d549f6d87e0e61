/*
 * Describes one annotation as a type, a list of points, text, a color and a Guid, and renders the
 * type and points as text.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;

namespace Selrodex.UnifiedClient.Services.Models.Annotation
{
    /// <summary>
    /// An annotation item as known by the server web app
    /// </summary>
    public class AnnotationItem
    {
        public AnnotationItem()
        {
        }

        /// <summary>
        /// Copies the given points into the existing list rather than keeping the caller's list. A
        /// null color becomes yellow; the parameterless constructor leaves Color at its default
        /// instead.
        /// </summary>
        public AnnotationItem(AnnotationType type, List<PointF> points = null, Color? color = null)
        {
            Type = type;
            if (points != null)
            {
                Points.AddRange(points);
            }
            Color = color ?? Color.Yellow;
        }

        public AnnotationType Type
        {
            get; set;
        }

        public List<PointF> Points { get; set; } = new List<PointF>();

        public string Text { get; set; } = string.Empty;

        public Color Color { get; set; }

        /// <summary>
        /// Each instance gets a fresh Guid unless one is assigned.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();

        /// <summary>
        /// For a type printing as T with points (1,2) and (3.5,4) the result is "T: 1,2 3.5,4";
        /// Text, Color and Guid are not included.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder($"{this.Type}:");
            foreach (var point in this.Points)
            {
                builder.Append($" {point.X},{point.Y}");
            }
            return builder.ToString();
        }
    }
}
