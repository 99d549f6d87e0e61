namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Files shipped with the app, such as the user manual.</summary>
public interface IAssetsService
{
    Task<string> GetFileUrlAsync(string path);

    Task OpenFileAsync(string path);
}
