/*
 * Extension helpers for sequences, lists and dictionaries. IsNOE, ForEach, AsNotNull, EmptyIfNull,
 * FirstOrDefaultNullSafe and AddRangeExt treat a null source as empty, while IsEmpty, TryGetKey
 * and SplitIntoSets expect a non-null one. IsNOE builds on IsEmpty, and IsNotNOE, AddRangeExt and
 * IgnoreNulls build on IsNOE.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandardPure
{
    public static class LinqHelper
    {
        /// <summary>
        /// Sorts ascending and returns one more than the number before the first gap wider than 1.
        /// With no gap the result is the maximum plus 1, and for an empty input it is null.
        /// Example: 7, 3, 5 sorts to 3, 5, 7; 5 - 3 = 2, so the result is 4. Numbers below the
        /// minimum are never considered, so 3, 4 gives 5.
        /// </summary>
        public static int? FirstMissing(this IEnumerable<int> numbers)
        {
            int? previous = null;
            foreach (int current in numbers.OrderBy(n => n))
            {
                // On the first item previous is null, so the lifted subtraction gives null and no
                // gap is reported; duplicates give 0 and are passed over.
                int? difference = current - previous;
                if (difference != null && difference > 1)
                {
                    return 1 + previous;
                }
                previous = current;
            }
            if (previous != null)
            {
                return 1 + previous;
            }
            return null;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Any stops at the first element, so at most one item is enumerated.
            return (source.Any() == false);
        }

        public static TValue TryGetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict,
                                            TKey key, TValue defaultValue = default(TValue))
        {
            return dict.TryGetValue(key, out var value) ? value : defaultValue;
        }


        /// <summary>
        /// Возвращает признак null or empty
        /// </summary>
        public static bool IsNOE<T>(this IEnumerable<T> list)
        {
            return (list == null || list.IsEmpty());
        }

        /// <summary>
        /// Возвращает признак NOT null or empty
        /// </summary>
        public static bool IsNotNOE<T>(this IEnumerable<T> list)
        {
            return !list.IsNOE();
        }

        public static TSource FirstOrDefaultNullSafe<TSource>(this IEnumerable<TSource> source)
        {
            return source == null ? default(TSource) : source.FirstOrDefault();
        }
        public static TSource FirstOrDefaultNullSafe<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            return source == null ? default(TSource) : source.FirstOrDefault(predicate);
        }

        public static IOrderedEnumerable<TSource> OrderByWithDirection<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, bool ascending)
        {
            return ascending ? source.OrderBy(keySelector) : source.OrderByDescending(keySelector);
        }

        public static IOrderedEnumerable<TSource> ThenByWithDirection<TSource, TKey>(this IOrderedEnumerable<TSource> source, Func<TSource, TKey> keySelector, bool ascending)
        {
            return ascending ? source.ThenBy(keySelector) : source.ThenByDescending(keySelector);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                return;
            }

            foreach (T item in source)
            {
                action(item);
            }
        }

        public static IEnumerable<T> AsNotNull<T>(this IEnumerable<T> original)
        {
            return original ?? Enumerable.Empty<T>();
        }

        public static IEnumerable<T> CatchExceptions<T>(this IEnumerable<T> src, Action<Exception> action = null)
        {
            // yield return is not allowed inside a try block that has a catch clause, so only
            // MoveNext is guarded and the item is yielded outside it.
            using (var enumerator = src.GetEnumerator())
            {
                var next = true;
                while (next)
                {
                    try
                    {
                        next = enumerator.MoveNext();
                    }
                    catch (Exception ex)
                    {
                        action?.Invoke(ex);
                        // next keeps its earlier value, true, so MoveNext is called again; whether
                        // items after the failure appear depends on the enumerator itself.
                        continue;
                    }
                    if (next)
                    {
                        yield return enumerator.Current;
                    }
                }
            }
        }

        public static void AddRangeExt<T>(this IList<T> list, IEnumerable<T> items)
        {
            if (list == null || items.IsNOE())
            {
                return;
            }

            if (list is List<T> theList)
            {
                theList.AddRange(items);
            }
            else
            {
                foreach (var item in items)
                {
                    list.Add(item);
                }
            }
        }

        public static IEnumerable<IEnumerable<T>> SplitIntoSets<T>(this IEnumerable<T> source, int itemsPerSet)
        {
            // Source does not need to be a list, but if it is then it's more efficient
            var sourceList = (source as List<T>) ?? source.ToList();
            // Each set is a lazy Skip/Take over sourceList. Example: 5 items with itemsPerSet 2
            // give sets starting at indexes 0, 2 and 4, holding 2, 2 and 1 items.
            for (int index = 0; index < sourceList.Count; index += itemsPerSet)
            {
                yield return sourceList.Skip(index).Take(itemsPerSet);
            }
        }

        public static bool TryGetKey<K, V>(this IDictionary<K, V> instance, V value, out K key)
        {
            // Linear scan by value; the first match in the dictionary's enumeration order wins.
            foreach (KeyValuePair<K, V> pair in instance)
            {
                if (pair.Value.Equals(value))
                {
                    key = pair.Key;
                    return true;
                }
            }

            key = default(K);
            return false;
        }

        public static ICollection<T> EmptyIfNull<T>(this ICollection<T> collection)
        {
            return collection ?? new List<T>();
        }

        public static IList<T> IgnoreNulls<T>(this IList<T> list)
        {
            // Returns the same list when it has no nulls and a new List<T> otherwise, so callers
            // get neither a guaranteed copy nor the guaranteed original.
            if (!list.IsNOE() && list.Any(e => e == null))
            {
                return list.Where(e => e != null).ToList();
            }
            return list;
        }
    }

}
