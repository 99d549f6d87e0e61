using Selrodex.UnifiedClient.ViewModels.Models;
namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>
/// The AnnotationAddedEventArgs class contains AnnotationItem data created by the user that has been added to the annotation canvas.
/// </summary>
public class AnnotationAddedEventArgs : EventArgs
{
    public readonly IAnnotationCanvasViewModel CanvasViewModel;
    public readonly AnnotationItemDM Item;

    public AnnotationAddedEventArgs(IAnnotationCanvasViewModel canvasViewModel, AnnotationItemDM item)
    {
        CanvasViewModel = canvasViewModel;
        Item = item; 
    }
}

/// <summary>
/// The AnnotationRemovedEventArgs class identifies the annotation canvas whose annotation items have been removed.
/// </summary>
public class AnnotationRemovedEventArgs : EventArgs
{
    public readonly IAnnotationCanvasViewModel CanvasViewModel;

    public AnnotationRemovedEventArgs(IAnnotationCanvasViewModel canvasViewModel)
    {
        CanvasViewModel = canvasViewModel;
    }
}
