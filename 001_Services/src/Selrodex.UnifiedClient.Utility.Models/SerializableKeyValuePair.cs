namespace Selrodex.UnifiedClient.Utility.Models;

/// <summary>A key and its value that serialize as an object with Key and Value properties.</summary>
public class SerializableKeyValuePair
{
    public SerializableKeyValuePair()
    {
    }

    public SerializableKeyValuePair(string key, string? value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; set; } = string.Empty;

    public string? Value { get; set; }
}
