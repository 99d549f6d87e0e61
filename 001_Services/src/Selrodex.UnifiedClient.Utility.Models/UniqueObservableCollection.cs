using System.Collections.ObjectModel;

namespace Selrodex.UnifiedClient.Utility.Models;

/// <summary>An observable collection that holds each item (by its comparer) at most once.</summary>
public class UniqueObservableCollection<T> : ObservableCollection<T>
{
    private readonly IEqualityComparer<T> comparer;
    private readonly IConflictResolver<T>? conflictResolver;

    public UniqueObservableCollection()
        : this(EqualityComparer<T>.Default)
    {
    }

    public UniqueObservableCollection(IEqualityComparer<T> comparer, IConflictResolver<T>? conflictResolver = null)
    {
        this.comparer = comparer ?? EqualityComparer<T>.Default;
        this.conflictResolver = conflictResolver;
    }

    /// <summary>Adds the item unless an equal one is already held.</summary>
    public bool TryAdd(T item)
    {
        if (Contains(item))
        {
            return false;
        }

        base.InsertItem(Count, item);
        return true;
    }

    /// <summary>
    /// Adds the items that are not held yet and lets the conflict resolver update the ones that are.
    /// </summary>
    /// <param name="added">The items that were added or updated.</param>
    /// <param name="existing">The items that were already held.</param>
    public void AddRange(IEnumerable<T> items, out List<T> added, out List<T> existing)
    {
        added = new List<T>();
        existing = new List<T>();

        foreach (var item in items)
        {
            var index = IndexOfItem(item);
            if (index < 0)
            {
                base.InsertItem(Count, item);
                added.Add(item);
                continue;
            }

            existing.Add(item);

            if (conflictResolver != null)
            {
                var current = this[index];
                var resolved = conflictResolver.Resolve(current, item);
                if (!ReferenceEquals(resolved, current))
                {
                    base.SetItem(index, resolved);
                    added.Add(resolved);
                }
            }
        }
    }

    public new bool Contains(T item) => IndexOfItem(item) >= 0;

    public new bool Remove(T item)
    {
        var index = IndexOfItem(item);
        if (index < 0)
        {
            return false;
        }

        RemoveItem(index);
        return true;
    }

    protected override void InsertItem(int index, T item)
    {
        if (!Contains(item))
        {
            base.InsertItem(index, item);
        }
    }

    protected override void SetItem(int index, T item)
    {
        var existing = IndexOfItem(item);
        if (existing < 0 || existing == index)
        {
            base.SetItem(index, item);
        }
    }

    private int IndexOfItem(T item)
    {
        for (var i = 0; i < Count; i++)
        {
            if (comparer.Equals(this[i], item))
            {
                return i;
            }
        }

        return -1;
    }
}
