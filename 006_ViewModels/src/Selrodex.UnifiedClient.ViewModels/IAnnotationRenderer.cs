using System.Drawing;
using Microsoft.JSInterop;
using Selrodex.UnifiedClient.ViewModels.Models;

namespace Selrodex.UnifiedClient.ViewModels;

/// <summary>Draws an image and its annotations onto a canvas and hands the result back as a URL.</summary>
public interface IAnnotationRenderer
{
    int VideoElementWidth { get; set; }
    RectangleF VideoRect { get; set; }
    RectangleF ClippingRect { get; set; }
    int LineThickness { get; set; }
    Task DrawURLAsync(string url);
    Task DrawImageAsync(IJSObjectReference image);
    Task DrawAnnotationSetAsync(AnnotationSetDM set, AnnotationItemDM? item = null);
    Task<string> GetDataURLAsync(string type = "image/jpeg", float quality = 1.0f);
    Task<string> GetBlobURLAsync(string type = "image/jpeg", float quality = 1.0f);
}
