/*
 * Turns native page navigation requests into events. NavigateToNativePage performs no navigation
 * itself, and with no subscriber the call does nothing.
 */
namespace Selrodex.UnifiedClient.SharedUI;

public class NativeNavEventArgs : EventArgs
{
    public readonly string Location;

    public NativeNavEventArgs(string location)
    {
        Location = location;
    }
}

public class NavigationService : INavigationService
{
    public event EventHandler<NativeNavEventArgs>? OnNavigateNativeFired;

    public void NavigateToNativePage(string url)
    {
        OnNavigateNativeFired?.Invoke(this, new NativeNavEventArgs(url));
    }
}
