using Selrodex.UnifiedClient.Utility;

namespace Selrodex.UnifiedClient.ViewModels.Models;

/// <summary>
/// Data Model of Annotation Set Type
/// <see cref="AnnotationSetType"/>
/// </summary>
public enum AnnotationSetTypeDM
{
    Camera,
    Image,
    Spotlight,
    SharedScreen
}
