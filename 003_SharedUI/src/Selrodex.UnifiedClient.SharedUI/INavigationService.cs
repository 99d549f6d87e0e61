/*
 * Contract for navigating to native pages by URL, with an event for listeners.
 */
namespace Selrodex.UnifiedClient.SharedUI;

public interface INavigationService
{
    event EventHandler<NativeNavEventArgs>? OnNavigateNativeFired;
    void NavigateToNativePage(string url);
}
