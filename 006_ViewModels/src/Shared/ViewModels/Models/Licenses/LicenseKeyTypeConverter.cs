/*
 * Converts a LicenseKey into a LicenseKeyDM for AutoMapper, mirroring the reverse converter.
 * Tenant, expiry, signature and certificate are copied as they are. Each license entry is
 * recreated as LicenseDM<T>, with T resolved from its ValueType string, and its Value is copied by
 * reflection. An unresolvable type name, or an instance that is not a LicenseBaseDM, throws
 * ArgumentException.
 */
using AutoMapper;
using Selrodex.UnifiedClient.Services.Models;
using Selrodex.UnifiedClient.ViewModels.Models.Licenses;

namespace Selrodex.UnifiedClient.ViewModels;

public class LicenseKeyTypeConverter : ITypeConverter<LicenseKey, LicenseKeyDM>
{
    public LicenseKeyDM Convert(LicenseKey source, LicenseKeyDM destination, ResolutionContext context)
    {
        // Any destination passed in is replaced, so mapping onto an existing object does not
        // update it.
        destination = new LicenseKeyDM
        {
            TenantId = source.TenantId,
            Licenses = source.Licenses.Select(x =>
            {
                var license = x.Value;
                var valueType = Type.GetType(license.ValueType);
                if (valueType != null)
                {
                    var type = typeof(LicenseDM<>).MakeGenericType(valueType);
                    if (Activator.CreateInstance(type) is LicenseBaseDM licenseBanseDM)
                    {
                        // If neither type exposes a Value property, the null-conditional calls
                        // skip the copy silently rather than failing.
                        var value = license.GetType().GetProperty("Value")?.GetValue(license);
                        type.GetProperty("Value")?.SetValue(licenseBanseDM, value);
                        return new KeyValuePair<string, LicenseBaseDM>(x.Key, licenseBanseDM);
                    }
                }

                throw new ArgumentException("Invalid license type: " + license.ValueType);

            }).ToDictionary(),
            Expiry = source.Expiry,
            Signature = source.Signature,
            Certificate = source.Certificate
        };
        return destination;
    }
}
