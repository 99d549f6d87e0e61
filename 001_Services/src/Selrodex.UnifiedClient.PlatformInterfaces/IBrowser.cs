namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Opens addresses in the system browser (a new tab on the web).</summary>
public interface IBrowser
{
    Task OpenAsync(string url);
}
