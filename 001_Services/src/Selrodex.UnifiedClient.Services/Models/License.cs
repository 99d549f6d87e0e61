/*
 * Models a license key whose Licenses map holds values of mixed types, each wrapped as License<T>.
 * LicenseBaseConverter reads the ValueType name stored with each entry, resolves it to a Type and
 * deserializes the object as License<that type>. Writing uses the runtime type, so ValueType and
 * Value are both written. LicenseKey.ToString serializes the whole key with default options.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Selrodex.UnifiedClient.Services.Models;

public class LicenseBaseConverter : JsonConverter<LicenseBase>
{
    /// <summary>
    /// Accepts LicenseBase and every type derived from it.
    /// </summary>
    public override bool CanConvert(Type typeToConvert)
    {
        return typeof(LicenseBase).IsAssignableFrom(typeToConvert);
    }

    public override LicenseBase? Read(
        ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        // Tries the Pascal-case name first and then the camel-case name. If neither is present, it
        // throws JsonException.
        if (!doc.RootElement.TryGetProperty(nameof(LicenseBase.ValueType), out var reasonDetail))
        {
            if (!doc.RootElement.TryGetProperty("valueType", out reasonDetail))
            {
                throw new JsonException("Missing ValueType property.");
            }
        }

        // Determine the concrete type of T
        var valueType = Type.GetType(reasonDetail.GetString()!);
        // Type.GetType returns null for a name it cannot resolve, which throws here. A name that
        // is not assembly-qualified is searched for only in the calling assembly and the core
        // library. For example, "System.Int32" resolves, and the object is then deserialized as
        // License<int> with the same options.
        if (valueType == null)
        {
            throw new JsonException($"Type {reasonDetail.GetString()} is not recognized.");
        }

        // Construct the concrete License<T> type
        var concreteType = typeof(License<>).MakeGenericType(valueType);

        // Deserialize the JSON into the concrete type
        return (LicenseBase)JsonSerializer.Deserialize(doc.RootElement.GetRawText(), concreteType, options)!;
    }

    public override void Write(
        Utf8JsonWriter writer, LicenseBase value, JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, value!.GetType(), options);
    }
}

[JsonConverter(typeof(LicenseBaseConverter))]
public abstract class LicenseBase
{
    /// <summary>
    /// Derived classes supply the type name that the converter uses to rebuild them.
    /// </summary>
    public abstract string ValueType { get; }
}

public class License<T> : LicenseBase
{
    /// <summary>
    /// The full name of T, for example "System.String" for License&lt;string&gt;, or empty if the
    /// runtime gives no full name.
    /// </summary>
    public override string ValueType => typeof(T).FullName ?? string.Empty;

    public T Value { get; init; } = default!;
}

public class LicenseKey
{
    /// <summary>
    /// Expiry, Certificate and Signature are left out of the JSON when they are null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? Expiry { get; set; }

    public string TenantId { get; set; } = string.Empty;

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Certificate { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Signature { get; set; }

    /// <summary>
    /// Values go through LicenseBaseConverter, so each entry keeps its own value type.
    /// </summary>
    public IDictionary<string, LicenseBase> Licenses { get; set; } = new Dictionary<string, LicenseBase>();

    public override string ToString()
    {
        // Uses default serializer options, so property names stay in Pascal case.
        return JsonSerializer.Serialize(this);
    }
}
