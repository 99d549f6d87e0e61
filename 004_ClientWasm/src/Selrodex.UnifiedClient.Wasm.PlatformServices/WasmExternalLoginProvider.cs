/*
 * Parses the external login claim with Newtonsoft.Json, giving null for a missing or malformed
 * claim.
 */
using Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;
using Selrodex.UnifiedClient.PlatformInterfaces.Interfaces.Auth;
using Newtonsoft.Json;

namespace Selrodex.UnifiedClient.Wasm.PlatformServices;

/// <summary>
/// <see cref="IExternalLoginProvider"/> reading the JSON the BFF puts in the external login claim.
/// </summary>
public class WasmExternalLoginProvider : IExternalLoginProvider
{
    public ExternalLogin? DeserializeExternalLoginClaim(string? claimValue)
    {
        if (string.IsNullOrWhiteSpace(claimValue))
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<ExternalLogin>(claimValue);
        }
        catch (JsonException ex)
        {
            // Only JSON errors are caught: the message goes to the console and the caller gets
            // null, as for an empty claim.
            Console.WriteLine("WasmExternalLoginProvider: invalid external login claim: " + ex.Message);
            return null;
        }
    }
}
