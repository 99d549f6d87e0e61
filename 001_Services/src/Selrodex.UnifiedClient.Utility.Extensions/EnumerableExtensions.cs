namespace Selrodex.UnifiedClient.Utility.Extensions;

/// <summary>Helpers for sequences (text among them).</summary>
public static class EnumerableExtensions
{
    /// <summary>Whether the sequence is null or holds no item (for text: null or "").</summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items is null || !items.Any();
}
