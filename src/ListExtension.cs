/*
 * Sorting helpers for List<T>: an in-place insertion sort using a custom comparison, and insertion
 * of one item into an already sorted list.
 */
using System;
using System.Collections.Generic;

namespace TALBETRA
{
    public static class ListExtension
    {
        public static void InsertionSort<T>(this List<T> list, Comparison<T> comparison)
        {
            var count = list.Count;
            for (var j = 1; j < count; j++)
            {
                var key = list[j];

                var i = j - 1;
                // Only strictly greater items shift right, so equal items keep their order.
                for (; i >= 0 && comparison(list[i], key) > 0; i--)
                {
                    list[i + 1] = list[i];
                }
                list[i + 1] = key;
            }
        }

        public static void AddSorted<T>(this List<T> list, T item) where T : IComparable<T>
        {
            if (list.Count == 0 || list[list.Count - 1].CompareTo(item) <= 0)
            {
                list.Add(item);
                return;
            }

            if (list[0].CompareTo(item) >= 0)
            {
                list.Insert(0, item);
                return;
            }

            int index = list.BinarySearch(item);

            if (index < 0)
            {
                // A negative result is the complement of the insertion point: adding 4 to [1, 3,
                // 5] gives -3, whose complement is 2.
                index = ~index;
            }

            list.Insert(index, item);
        }
    }
}
