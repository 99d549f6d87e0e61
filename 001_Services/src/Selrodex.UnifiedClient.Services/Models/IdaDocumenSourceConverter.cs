/*
 * Reads an IdaDocumentSource from JSON by checking its numeric Type field and then deserializing
 * the same object as the matching concrete class. Writing serializes the runtime type, so the
 * fields added by the subclass are kept.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using System;

namespace Selrodex.UnifiedClient.Services.Models;

public class IdaDocumentSourceConverter : JsonConverter<IdaDocumentSource>
{
    public override IdaDocumentSource? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using (var doc = JsonDocument.ParseValue(ref reader))
        {
            var root = doc.RootElement;
            // The field is looked up as "Type" first and then as "type", so both Pascal-case and
            // camel-case payloads are read.
            var hasType = root.TryGetProperty(nameof(IdaDocumentSource.Type), out var typeProperty) ||
                root.TryGetProperty(nameof(IdaDocumentSource.Type).ToLower(), out typeProperty);

            // A missing field becomes enum value 0. GetInt32 throws if the field is present but is
            // not a JSON number.
            var type = (IdaDocumentSourceType)(hasType ? typeProperty.GetInt32() : 0);
            // Each branch deserializes the raw text of the whole object again. Any value other
            // than Blob or SharePoint throws JsonException.
            return type switch
            {
                IdaDocumentSourceType.Blob => JsonSerializer.Deserialize<IdaBlobDocumentSource>(root.GetRawText(), options) ?? throw new JsonException("Error deserializing IdaBlobDocumentSource"),
                IdaDocumentSourceType.SharePoint => JsonSerializer.Deserialize<IdaSharePointDocumentSource>(root.GetRawText(), options) ?? throw new JsonException("Error deserializing IdaSharePointDocumentSource"),
                _ => throw new JsonException("Unknown type for IdaDocumentSource deserialization"),
            };
        }
    }

    public override void Write(Utf8JsonWriter writer, IdaDocumentSource value, JsonSerializerOptions options)
    {
        // Passing value.GetType() rather than the base type writes every property of the concrete
        // class.
        JsonSerializer.Serialize(writer, value, value!.GetType(), options);
    }
}
