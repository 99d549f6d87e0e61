/*
 * Enumerations naming the surface an annotation set is drawn on and the shape of each single
 * annotation.
 */
using System.Net.Http;

namespace Selrodex.UnifiedClient.Services.Models.Annotation
{
    public enum AnnotationSetType
    {
        Camera,
        Image,
        Spotlight,
        SharedScreen
    }
    public enum AnnotationType
    {
        Freehand,
        Line,
        Arrow,
        Rectangle,
        Circle,
        Text
    }
}
