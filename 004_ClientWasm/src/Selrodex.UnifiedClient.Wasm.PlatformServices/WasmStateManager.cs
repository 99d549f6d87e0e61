using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IStateManager"/> that keeps each context's items in the browser's localStorage, so they outlive a page load.
/// </summary>
public class WasmStateManager : IStateManager
{
    private const string KeyPrefix = "state";

    private readonly IJSRuntime _jsRuntime;

    public WasmStateManager(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task<T?> GetItemAsync<T>(string key, T? defaultValue, string context, CancellationToken cancellationToken = default)
    {
        var json = await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", cancellationToken, StorageKey(key, context));
        if (json is null)
        {
            return defaultValue;
        }

        try
        {
            return JsonConvert.DeserializeObject<T>(json) ?? defaultValue;
        }
        catch (JsonException)
        {
            return defaultValue;
        }
    }

    public async Task SetItemAsync<T>(string key, T value, string context, CancellationToken cancellationToken = default)
    {
        var storageKey = StorageKey(key, context);
        if (value is null)
        {
            await _jsRuntime.InvokeVoidAsync("localStorage.removeItem", cancellationToken, storageKey);
            return;
        }

        await _jsRuntime.InvokeVoidAsync("localStorage.setItem", cancellationToken, storageKey, JsonConvert.SerializeObject(value));
    }

    public async Task<bool> ContainsKeyAsync(string key, string context, CancellationToken cancellationToken = default)
    {
        return await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", cancellationToken, StorageKey(key, context)) is not null;
    }

    private static string StorageKey(string key, string context) => $"{KeyPrefix}:{context}:{key}";
}
