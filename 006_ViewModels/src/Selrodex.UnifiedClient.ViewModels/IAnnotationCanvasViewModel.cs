/*
 * Contract for one canvas: callers set its annotation set, video size and drawing type, create or
 * fetch a set by set type and optional user, add items, and listen for added and removed items.
 */
using System.Drawing;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Controls one annotation canvas and the annotation set it shows.</summary>
public interface IAnnotationCanvasViewModel : IViewModelBase, IAsyncDisposable
{
    AnnotationSetDM Set { get; set; }
    Size VideoSize { get; set; }
    bool IsInCall { get; }
    AnnotationTypeDM Type { get; set; }
    Color Color { get; }
    int Thickness { get; }
    event EventHandler<AnnotationAddedEventArgs> ItemAdded;
    event EventHandler<AnnotationRemovedEventArgs> ItemsRemoved;
    /// <summary>
    /// The user id defaults to an empty string, both here and in GetSet.
    /// </summary>
    Task CreateSetAsync(AnnotationSetTypeDM type, string userId = "");
    void GetSet(AnnotationSetTypeDM type, string userId = "");
    Task AddItemAsync(AnnotationItemDM item);
}
