using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Data Model of AnnotationType
/// <see cref="AnnotationType"/>
/// </summary>
public enum AnnotationTypeDM
{
    Freehand,
    Line,
    Arrow,
    Rectangle,
    Circle,
    Text
}
