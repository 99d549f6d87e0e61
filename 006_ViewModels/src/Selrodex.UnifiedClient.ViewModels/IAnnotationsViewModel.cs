using System.Drawing;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Keeps the annotation canvases of a view together: drawing type, colour, thickness, undo and redo.</summary>
public interface IAnnotationsViewModel : IViewModelBase, IDisposable
{
    bool IsAnnotationSetupComplete { get; }
    AnnotationTypeDM Type { get; set; }
    Color Color { get; set; }
    int Thickness { get; set; }
    bool CanErase { get; }
    bool CanUndo { get; }
    bool CanRedo { get; }
    void AddViewModel(IAnnotationCanvasViewModel viewModel);
    void RemoveViewModel(IAnnotationCanvasViewModel viewModel);
    Task RemoveAllAnnotationsAsync(bool allowUndo = true);
    Task UndoAsync();
    Task RedoAsync();
}
