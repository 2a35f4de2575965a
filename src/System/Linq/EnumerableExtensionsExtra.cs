using System.Collections.ObjectModel;

namespace System.Linq
{
    /// <summary>
    /// Contains extensions that deal with IEnumerables
    /// </summary>
    public static class EnumerableExtensionsExtra
    {
        /// <summary>
        /// Returns the reference to the instance since it's already a readonly list
        /// </summary>
        /// <typeparam name="TSource">List element type</typeparam>
        /// <param name="source">The readonly list instance</param>
        public static IReadOnlyList<TSource> AsReadOnlyList<TSource>(this IReadOnlyList<TSource> source) => source;

        /// <summary>
        /// Converts an enumerable into a ReadOnlyCollection
        /// </summary>
        /// <typeparam name="TSource">Element type</typeparam>
        /// <param name="enumerable">The enumerable to convert</param>
        public static ReadOnlyCollection<TSource> AsReadOnly<TSource>(this IEnumerable<TSource> enumerable) => enumerable.AsList()?.AsReadOnly();

        /// <summary>
        /// Converts a list into a ReadOnlyList
        /// </summary>
        /// <typeparam name="TSource">Element type</typeparam>
        /// <param name="source">The list to convert</param>
        public static IReadOnlyList<TSource> ToReadOnly<TSource>(this IList<TSource> source)
        {
            // Wraps the list without copying, so later changes to the source show through. Null in
            // gives null out.
            return source == null ? null : new ReadOnlyCollection<TSource>(source);
        }

        /// <summary>
        /// Enumerates once and returns a list snapshot, so deferred queries are not re-run.
        /// </summary>
        public static IReadOnlyList<TSource> Evaluate<TSource>(this IEnumerable<TSource> source)
        {
            return source.ToList();
        }

        /// <summary>
        /// Flattens a sequence of sequence of T into a one level less degree. A IEnumerable of IEnumerable of T is converted into an IEnumerable of T.
        /// <para>This operation is lazy.</para>
        /// </summary>
        public static IEnumerable<TSource> Flatten<TSource>(this IEnumerable<IEnumerable<TSource>> source)
        {
            return source.SelectMany(r => r);
        }

        /// <summary>
        /// Converts an IEnumerable into a List of the converter's result
        /// </summary>
        public static IReadOnlyList<TResult> Convert<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, TResult> converter)
        {
            // Eager: the converter runs once per item before returning.
            return source.Select(item => converter(item)).ToArray();
        }

        /// <summary>
        /// Converts an IEnumerable into a List of the converter's result
        /// </summary>
        public static IReadOnlyList<TResult> Convert<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, int, TResult> converter)
        {
            return source.Select(converter).ToArray();
        }

        /// <summary>
        /// Converts the IEnumerable to a list if it isn't already a List
        /// </summary>
        public static List<TSource> AsList<TSource>(this IEnumerable<TSource> source)
        {
            // An existing List is returned as the same instance, so changes to it affect the
            // caller's list. Null gives null.
            return (source as List<TSource>) ?? source?.ToList();
        }

        /// <summary>
        /// Converts the IEnumerable to an array if it isn't already an array
        /// </summary>
        public static TSource[] AsArray<TSource>(this IEnumerable<TSource> source)
        {
            // An existing array is returned as the same instance. Null gives null.
            return (source as TSource[]) ?? source?.ToArray();
        }

        /// <summary>
        /// Invokes Take(n-1) on the underlying enumerable where n is the number of elements in the enumerable
        /// </summary>
        public static IEnumerable<TSource> SkipLast<TSource>(this IEnumerable<TSource> source)
        {
            // Materializes the whole source. Take(-1) yields nothing, so empty input gives an
            // empty list. For example, [1,2,3] gives [1,2].
            var tempSource = source.ToList();
            return tempSource.Take(tempSource.Count - 1).ToList();
        }

        /// <summary>
        /// Invokes the line (Only OR FirstOrDefault)
        /// </summary>
        public static TSource OnlyOrDefault<TSource>(this IEnumerable<TSource> source)
        {
            // Zero items and more than one item both give default, where SingleOrDefault would
            // throw for many. For example, [5] gives 5 and [5,6] gives default.
            var listSource = source.ToList();
            return listSource.Count == 1 ? listSource.FirstOrDefault() : default(TSource);
        }

        /// <summary>
        /// Executes an action on each item of the supplied collection
        /// </summary>
        public static void ForEach<TSource>(this IEnumerable<TSource> source, Action<TSource> action)
        {
            // A null source is a no-op, not an error.
            if (source == null)
                return;

            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// True when the sequence has no items
        /// </summary>
        public static bool IsEmpty<TSource>(this IEnumerable<TSource> source) => !source.Any();

        /// <summary>
        /// True when any item matches the predicate
        /// </summary>
        public static bool Contains<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) => source.Any(predicate);
    }
}
