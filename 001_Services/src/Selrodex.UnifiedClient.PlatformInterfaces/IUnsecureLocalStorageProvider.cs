namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Unencrypted key/value storage on the device (browser local storage on the web).</summary>
public interface IUnsecureLocalStorageProvider
{
    T Get<T>(string key, T defaultValue);

    void Set<T>(string key, T value);

    Task<T> GetAsync<T>(string key, T defaultValue);

    Task SetAsync<T>(string key, T value);

    Task RemoveAsync(string key);
}
