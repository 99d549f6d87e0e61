/*
 * Loads the embedded JSON string table once, on the first lookup, and answers every later lookup
 * from that cached dictionary.
 */
using System.Text.Json;

namespace Selrodex.UnifiedClient.Resources
{
    /// <summary>Looks up the texts of the string table shipped with this assembly (Strings.json).</summary>
    public class StringLocalizer
    {
        private const string ResourceName = "Selrodex.UnifiedClient.Resources.Strings.json";

        private static readonly Lazy<IReadOnlyDictionary<string, string>> table = new(LoadTable);

        /// <summary>
        /// A key missing from the table comes back as the key itself, and a null key comes back as
        /// an empty string.
        /// </summary>
        public string this[string key] => key != null && table.Value.TryGetValue(key, out var text) ? text : key ?? string.Empty;

        private static IReadOnlyDictionary<string, string> LoadTable()
        {
            using var stream = typeof(StringLocalizer).Assembly.GetManifestResourceStream(ResourceName)
                ?? throw new InvalidOperationException($"String table {ResourceName} is missing.");
            return JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
        }
    }
}
