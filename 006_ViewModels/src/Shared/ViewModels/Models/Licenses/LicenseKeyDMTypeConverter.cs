/*
 * Converts a LicenseKeyDM into a LicenseKey for AutoMapper. Tenant, expiry, signature and
 * certificate are copied directly, and each license entry is rebuilt by reflection. The entry's
 * ValueType string is resolved to a type, a License<T> over that type is created, and the entry's
 * Value is copied into it. A name Type.GetType cannot resolve, or an instance that is not a
 * LicenseBase, throws ArgumentException.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Licenses;

namespace Selrodex.UnifiedClient.ViewModels;

public class LicenseKeyDMTypeConverter : ITypeConverter<LicenseKeyDM, LicenseKey>
{
    public LicenseKey Convert(LicenseKeyDM source, LicenseKey destination, ResolutionContext context)
    {
        // The incoming destination is ignored; a fresh LicenseKey is always built and returned.
        destination = new LicenseKey
        {
            TenantId = source.TenantId,
            Licenses = source.Licenses.Select(x =>
            {
                var licenseDM = x.Value;
                var valueType = Type.GetType(licenseDM.ValueType);
                if (valueType != null)
                {
                    var type = typeof(License<>).MakeGenericType(valueType);
                    if (Activator.CreateInstance(type) is LicenseBase license)
                    {
                        // Value is read from the runtime type of the entry; if either type lacks a
                        // Value property, the copy is skipped and the new license keeps its
                        // default Value.
                        var value = licenseDM.GetType().GetProperty("Value")?.GetValue(licenseDM);
                        type.GetProperty("Value")?.SetValue(license, value);
                        return new KeyValuePair<string, LicenseBase>(x.Key, license);
                    }
                }

                throw new ArgumentException("Invalid license type: " + licenseDM.ValueType);

            }).ToDictionary(),
            Expiry = source.Expiry,
            Signature = source.Signature,
            Certificate = source.Certificate
        };
        return destination;
    }
}
