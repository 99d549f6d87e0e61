namespace Selrodex.UnifiedClient.PlatformInterfaces;

/// <summary>Keeps state items by key within a context (for example one service's state) across page loads.</summary>
public interface IStateManager
{
    Task<T?> GetItemAsync<T>(string key, T? defaultValue, string context, CancellationToken cancellationToken = default);

    Task SetItemAsync<T>(string key, T value, string context, CancellationToken cancellationToken = default);

    Task<bool> ContainsKeyAsync(string key, string context, CancellationToken cancellationToken = default);
}
