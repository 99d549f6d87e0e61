namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Tells whether the app is in the foreground and calls back when that changes.</summary>
public interface IAppLifecycleProvider
{
    bool IsActive { get; }

    void SetOnActivated(Action action);

    void RemoveOnActivated(Action action);

    void SetOnDeactivated(Action action);

    void RemoveOnDeactivated(Action action);
}
