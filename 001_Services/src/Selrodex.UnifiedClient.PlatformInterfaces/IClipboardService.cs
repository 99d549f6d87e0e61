/*
 * Platform abstraction for copying text to the system clipboard.
 */
namespace Selrodex.UnifiedClient.PlatformInterfaces;

public interface IClipboardService
{
    Task SetTextAsync(string text);
}
