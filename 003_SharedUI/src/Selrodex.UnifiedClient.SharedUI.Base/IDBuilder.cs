namespace Selrodex.UnifiedClient.SharedUI.Base;

/// <summary>Builds the element ids that tests and tracking find components by: prefix-root-components-id.</summary>
public static class IDBuilder
{
    public const string RootPrefix = "now-";

    public static string BuildId(string root, IEnumerable<string> components, string id = "")
    {
        var parts = new List<string> { root };
        parts.AddRange(components.Where(c => !string.IsNullOrEmpty(c)));
        if (!string.IsNullOrEmpty(id))
            parts.Add(id);
        return string.Join("-", parts);
    }
}
