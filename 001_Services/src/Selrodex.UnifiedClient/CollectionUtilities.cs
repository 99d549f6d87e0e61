namespace Selrodex.UnifiedClient;

public static class CollectionUtilities
{
    /// <summary>True when the sequence (a string included) is null or has no elements.</summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T>? enumerable) => enumerable == null || !enumerable.Any();
}
