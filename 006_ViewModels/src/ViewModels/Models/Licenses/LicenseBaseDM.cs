/*
 * Licenses carry a typed value, and the base type is tied to a converter. On read, it resolves the
 * type named in ValueType and deserializes into LicenseDM of that type. On write, it serializes
 * the runtime type.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.ViewModels.Models.Licenses;

[JsonConverter(typeof(LicenseBaseDMConverter))]
public abstract class LicenseBaseDM
{
    public abstract string ValueType { get; }
}

public class LicenseDM<T> : LicenseBaseDM
{
    public override string ValueType => typeof(T).FullName ?? String.Empty;

    public T? Value { get; init; }
}

public class LicenseBaseDMConverter : JsonConverter<LicenseBaseDM>
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeof(LicenseBaseDM).IsAssignableFrom(typeToConvert);
    }

    public override LicenseBaseDM? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);

        // Both casings are tried, so JSON written with either naming policy is accepted.
        if (!doc.RootElement.TryGetProperty("ValueType", out var valueTypeElement) && !doc.RootElement.TryGetProperty("valueType", out valueTypeElement))
            throw new JsonException("Missing ValueType property.");

        // Type.GetType takes the full name, so "System.Int32" gives LicenseDM<Int32>; a name it
        // cannot find returns null and throws below.
        var targetType = Type.GetType(valueTypeElement.GetString()!);

        if (targetType is null)
            throw new JsonException($"Type {valueTypeElement.GetString()} is not recognized.");

        var licenseType = typeof(LicenseDM<>).MakeGenericType([targetType]);

        var deserializedLicense = JsonSerializer.Deserialize(doc.RootElement.GetRawText(), licenseType, options);

        return (LicenseBaseDM?)deserializedLicense;
    }

    public override void Write(Utf8JsonWriter writer, LicenseBaseDM value, JsonSerializerOptions options)
    {
        // Uses the runtime type so that both Value and ValueType are written.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
