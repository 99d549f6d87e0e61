/*
 * Annotation notification codes raised through IAnnotationService: Clear is 0,
 * UserAnnotationsCleared is 1.
 */
namespace Selrodex.UnifiedClient.Services;

public enum AnnotationNotificationCode
{
    Clear,
    UserAnnotationsCleared,
}
