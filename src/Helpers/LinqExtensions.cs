/*
 * Extension helpers for sequences and collections: an emptiness test that tolerates null,
 * conversion to an ObservableCollection, and adding many items to an existing collection.
 */
using System.Collections.ObjectModel;

namespace MasterLink.Helpers;

public static class LinqExtensions
{
    /// <summary>
    /// Returns false for a null sequence instead of throwing; otherwise Any stops at the first
    /// element.
    /// </summary>
    public static bool HasAny<T>(this IEnumerable<T> items)
    {
        bool hasItems = false;

        if (items is not null)
        {
            hasItems = items.Any();
        }

        return hasItems;
    }

    public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
    {
        return new ObservableCollection<T>(items);
    }

    /// <summary>
    /// Returns the same collection it was given, so calls can be chained.
    /// </summary>
    public static ICollection<T> AddRange<T>(this ICollection<T> source, IEnumerable<T> addSource)
    {
        foreach (T item in addSource)
        {
            source.Add(item);
        }

        return source;
    }
}
