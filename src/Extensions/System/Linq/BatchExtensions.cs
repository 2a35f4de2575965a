/*
 * Splits a sequence lazily into consecutive lists of maxCount items. A shorter last list holds any
 * remainder, and an empty source yields nothing; for example, five items with maxCount 2 give
 * [a,b], [c,d], [e].
 */
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.Extensions.System.Linq;

public static class BatchExtensions
{
    public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int maxCount)
    {
        var batch = new List<T>(maxCount);
        foreach (var item in source)
        {
            batch.Add(item);
            if (batch.Count == maxCount)
            {
                yield return batch;
                // A new list is started rather than clearing the old one, because the caller now
                // holds the yielded list.
                batch = new List<T>(maxCount);
            }
        }

        if (batch.Any())
        {
            yield return batch;
        }
    }
}
