using System;
using System.Collections.Generic;

public static class ListExtensions
{
    // Removes and returns the first item that matches, or the last item when there is no match; default when empty.
    public static T PopItem<T>(this List<T> list, Predicate<T> match = null)
    {
        int index = match != null ? list.FindIndex(match) : -1;
        if (index < 0)
        {
            index = list.Count - 1;
        }
        return index < 0 ? default(T) : list.PopItemAt(index);
    }

    public static T PopItemAt<T>(this List<T> list, int index)
    {
        T item = list[index];
        list.RemoveAt(index);
        return item;
    }

    // Removes and returns a random item, leaving out the first skipFirst and the last skipLast items; default when none is left.
    public static T PopRandomItem<T>(this List<T> list, int skipFirst = 0, int skipLast = 0)
    {
        if (list.Count - skipLast <= skipFirst)
        {
            return default(T);
        }
        return list.PopItemAt(UnityEngine.Random.Range(skipFirst, list.Count - skipLast));
    }

    public static T GetRandomItem<T>(this List<T> list)
    {
        return list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : default(T);
    }

    public static T LastItem<T>(this List<T> list)
    {
        return list.Count > 0 ? list[list.Count - 1] : default(T);
    }

    public static void ReplaceItems<T>(this List<T> list, IEnumerable<T> items)
    {
        list.Clear();
        list.AddRange(items);
    }

    // Stable in-place sort.
    public static void InsertionSort<T>(this List<T> list, Comparison<T> comparison)
    {
        for (int i = 1; i < list.Count; i++)
        {
            T item = list[i];
            int j = i - 1;
            while (j >= 0 && comparison(list[j], item) > 0)
            {
                list[j + 1] = list[j];
                j--;
            }
            list[j + 1] = item;
        }
    }
}
