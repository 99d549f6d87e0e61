using System.Threading.Tasks;

namespace Selrodex.UnifiedClient.ViewModels;

public interface IClipboardViewModel : IViewModelBase
{
    /// <summary>
    /// Sets the text to the clipboard.
    /// </summary>
    /// <param name="text">String to put on the clipboard</param>
    /// <returns>An awaitable task.</returns>
    Task SetTextAsync(string text);
}
