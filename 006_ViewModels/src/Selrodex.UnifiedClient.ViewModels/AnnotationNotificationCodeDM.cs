namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Data model of the annotation service's notification codes.</summary>
public enum AnnotationNotificationCodeDM
{
    Clear,
    UserAnnotationsCleared
}
