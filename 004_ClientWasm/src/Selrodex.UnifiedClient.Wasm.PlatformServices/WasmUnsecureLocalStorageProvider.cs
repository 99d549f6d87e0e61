using System.Text.Json;
using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IUnsecureLocalStorageProvider"/> over the browser's localStorage; values are stored as JSON.
/// </summary>
public class WasmUnsecureLocalStorageProvider : IUnsecureLocalStorageProvider
{
    private readonly IJSInProcessRuntime _jsRuntime;

    public WasmUnsecureLocalStorageProvider(IJSRuntime jsRuntime)
    {
        _jsRuntime = (IJSInProcessRuntime)jsRuntime;
    }

    public T Get<T>(string key, T defaultValue)
    {
        var json = _jsRuntime.Invoke<string?>("localStorage.getItem", key);
        if (json is null)
        {
            return defaultValue;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(json) ?? defaultValue;
        }
        catch (JsonException)
        {
            return defaultValue;
        }
    }

    public void Set<T>(string key, T value)
    {
        _jsRuntime.InvokeVoid("localStorage.setItem", key, JsonSerializer.Serialize(value));
    }

    public Task<T> GetAsync<T>(string key, T defaultValue) => Task.FromResult(Get(key, defaultValue));

    public Task SetAsync<T>(string key, T value)
    {
        Set(key, value);
        return Task.CompletedTask;
    }

    public Task RemoveAsync(string key)
    {
        _jsRuntime.InvokeVoid("localStorage.removeItem", key);
        return Task.CompletedTask;
    }
}
