/*
 * Checks that AddSorted keeps the list in order as items arrive, duplicates included, and that
 * InsertionSort keeps equal keys in their input order.
 */
using System.Collections.Generic;
using TALBETRA;
using Xunit;

public class ListExtensionTests
{
    [Fact]
    public void AddSortedKeepsTheListSortedWhereverTheItemFalls()
    {
        var list = new List<int>();
        foreach (var n in new[] { 5, 1, 9, 3, 3, 7, 0 })
            list.AddSorted(n);
        Assert.Equal(new[] { 0, 1, 3, 3, 5, 7, 9 }, list);
    }

    [Fact]
    public void InsertionSortIsStableForEqualKeys()
    {
        var list = new List<KeyValuePair<int, string>>
        {
            new KeyValuePair<int, string>(2, "a"), new KeyValuePair<int, string>(1, "b"),
            new KeyValuePair<int, string>(2, "c"), new KeyValuePair<int, string>(1, "d"),
        };
        list.InsertionSort((x, y) => x.Key.CompareTo(y.Key));
        // Key 1 keeps b before d and key 2 keeps a before c, as in the input.
        Assert.Equal(new[] { "b", "d", "a", "c" }, list.ConvertAll(p => p.Value));
    }
}
