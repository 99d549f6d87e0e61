namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Settings that a device administrator deploys with the app, when the platform supports it.</summary>
public interface ICustomAppSettingsProvider
{
    bool SettingsLoaded { get; }

    string SettingsName { get; }
}
