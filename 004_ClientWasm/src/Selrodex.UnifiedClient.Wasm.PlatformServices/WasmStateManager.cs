using Selrodex.UnifiedClient.PlatformInterfaces;
using Microsoft.JSInterop;
using System.Security.Claims;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IStateManager"/> that keeps each context's items in the browser's localStorage, so they outlive a page load.
/// </summary>
public class WasmStateManager : IStateManager
{
    private const string KeyPrefix = "state";

    private static readonly JsonSerializerSettings Settings = new() { Converters = { new ClaimsPrincipalConverter() } };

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
            return JsonConvert.DeserializeObject<T>(json, Settings) ?? defaultValue;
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

        await _jsRuntime.InvokeVoidAsync("localStorage.setItem", cancellationToken, storageKey, JsonConvert.SerializeObject(value, Settings));
    }

    public async Task<bool> ContainsKeyAsync(string key, string context, CancellationToken cancellationToken = default)
    {
        return await _jsRuntime.InvokeAsync<string?>("localStorage.getItem", cancellationToken, StorageKey(key, context)) is not null;
    }

    private static string StorageKey(string key, string context) => $"{KeyPrefix}:{context}:{key}";

    /// <summary>A ClaimsPrincipal (kept in saved identities) as its identities and claims; the runtime refuses to serialize it.</summary>
    private sealed class ClaimsPrincipalConverter : JsonConverter<ClaimsPrincipal>
    {
        public override void WriteJson(JsonWriter writer, ClaimsPrincipal? value, JsonSerializer serializer) =>
            serializer.Serialize(writer, value?.Identities.Select(i => new { i.AuthenticationType, i.NameClaimType, i.RoleClaimType, Claims = i.Claims.Select(c => new { c.Type, c.Value }) }));

        public override ClaimsPrincipal ReadJson(JsonReader reader, Type objectType, ClaimsPrincipal? existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? new ClaimsPrincipal() : new ClaimsPrincipal(JArray.Load(reader).Select(i => new ClaimsIdentity(
                i["Claims"]!.Select(c => new Claim((string)c["Type"]!, (string)c["Value"]!)), (string?)i["AuthenticationType"], (string?)i["NameClaimType"], (string?)i["RoleClaimType"])));
    }
}
