/*
 * Forwards text to the injected platform clipboard service, so views can copy through a view
 * model.
 */
using System.Diagnostics.CodeAnalysis;

using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.ViewModels;

public class ClipboardViewModel : ViewModelBase, IClipboardViewModel
{
    private readonly IClipboardService clipboardService;
    public ClipboardViewModel(IClipboardService clipboardService)
    {
        this.clipboardService = clipboardService;
    }

    /// <summary>
    /// The platform write is awaited, so its failures reach the caller.
    /// </summary>
    public async Task SetTextAsync(string text)
    {
        await clipboardService.SetTextAsync(text);
    }
}
