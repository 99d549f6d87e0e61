namespace Selrodex.UnifiedClient.PlatformInterfaces.Auth.Models;

/// <summary>Authentication context values passed to the identity provider at sign-in.</summary>
public class AcrValues
{
    public string? Meeting { get; set; }

    public string? Brand { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    /// <summary>The set values as "name:value" pairs separated by spaces, escaped for a query string.</summary>
    public string ToQueryString()
    {
        var values = new[]
        {
            ("meeting", Meeting),
            ("brand", Brand),
            ("firstName", FirstName),
            ("lastName", LastName)
        }
        .Where(v => !string.IsNullOrWhiteSpace(v.Item2))
        .Select(v => $"{v.Item1}:{v.Item2}");

        return Uri.EscapeDataString(string.Join(' ', values));
    }
}
