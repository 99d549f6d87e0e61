/*
 * Exposes whether the app is currently active as an observable property, and forwards activation
 * and deactivation callback registration to the platform lifecycle provider.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using Selrodex.UnifiedClient.PlatformInterfaces;

namespace Selrodex.UnifiedClient.Services;

public partial class AppLifecycleService : ServiceBase, IAppLifecycleService
{
    private readonly IAppLifecycleProvider appLifecycleProvider;

    [ObservableProperty]
    private bool _isActive;

    public AppLifecycleService(IAppLifecycleProvider appLifecycleProvider, IBaseServices baseServices) : base(baseServices)
    {
        this.appLifecycleProvider = appLifecycleProvider;
        // Its own handlers are attached before reading the provider's current state, so a
        // transition happening between the two steps is not missed.
        this.appLifecycleProvider.SetOnActivated(HandleOnActivated);
        this.appLifecycleProvider.SetOnDeactivated(HandleOnDeactivated);

        this.IsActive = this.appLifecycleProvider.IsActive;
    }

    private void HandleOnActivated()
    {
        this.IsActive = true;
    }

    private void HandleOnDeactivated()
    {
        this.IsActive = false;
    }

    /// <summary>
    /// Registers the caller's action directly with the provider. It does not affect IsActive, which
    /// is driven only by the handlers attached in the constructor.
    /// </summary>
    public void SetOnActivated(Action action)
    {
        appLifecycleProvider.SetOnActivated(action);
    }

    public void RemoveOnActivated(Action action)
    {
        appLifecycleProvider.RemoveOnActivated(action);
    }

    public void SetOnDeactivated(Action action)
    {
        appLifecycleProvider.SetOnDeactivated(action);
    }

    public void RemoveOnDeactivated(Action action)
    {
        appLifecycleProvider.RemoveOnDeactivated(action);
    }
}
