namespace Selrodex.UnifiedClient.Utility.Models;

/// <summary>Decides what a <see cref="UniqueObservableCollection{T}"/> keeps when an item it already holds is added again.</summary>
public interface IConflictResolver<T>
{
    /// <summary>Returns the item to keep; returning <paramref name="existing"/> leaves the collection unchanged.</summary>
    T Resolve(T existing, T incoming);
}
