/*
 * A license key holding a tenant, licenses keyed by string, an optional expiry, and an optional
 * certificate and signature; IsValid and IsSigned are computed and kept out of JSON.
 */
using System.Text.Json.Serialization;
using Microsoft.IdentityModel.Tokens;

namespace Selrodex.UnifiedClient.ViewModels.Models.Licenses;

public class LicenseKeyDM
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string TenantId { get; set; } = string.Empty;

    public IDictionary<string, LicenseBaseDM> Licenses { get; set; } = new Dictionary<string, LicenseBaseDM>();

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? Expiry { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Certificate { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Signature { get; set; }

    [JsonIgnore]
    public bool IsValid
    {
        // Signed keys need a tenant and a future expiry. Unsigned keys pass with no expiry or a
        // future one, so a null Expiry is valid only when unsigned.
        get => IsSigned
            ? !TenantId.IsNullOrEmpty() && Expiry != null && Expiry > DateTime.UtcNow
            : Expiry == null || Expiry > DateTime.UtcNow;
    }

    [JsonIgnore]
    public bool IsSigned
    {
        get => !Certificate.IsNullOrEmpty() && !Signature.IsNullOrEmpty();
    }
}
