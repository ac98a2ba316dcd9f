using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

/// <summary>
/// Provides extensions to aggregate and search generic collections.
/// </summary>
namespace Utility.Collections
{
    public static class Extensions
    {

        /// <summary>
        /// Returns the mean, or average, of a list of values.
        /// </summary>
        public static float Mean(this IList<float> items)
        {
            float sum = 0;
            foreach (float item in items)
                sum += item;
            return sum / items.Count;
        }

        /// <summary>
        /// Returns the mean, or average, of a list of values.
        /// </summary>
        public static float Mean(this IEnumerable<float> items)
        {
            int count = 0;
            float sum = 0;
            foreach (float item in items)
            {
                sum += item;
                count++;
            }
            return sum / count;
        }

        /// <summary>
        /// Returns the mean, or average, of a list of values.
        /// </summary>
        public static float Mean<T>(this IList<T> list, Func<T, float> map)
        {
            float sum = 0;
            foreach (T item in list)
                sum += map(item);
            return sum / list.Count;
        }

        /// <summary>
        /// Returns the median, or middle, value of a list of values.
        /// </summary>
        public static float Median(this IEnumerable<float> items)
        {
            List<float> sorted = new List<float>(items);
            sorted.Sort();
            int middle = sorted.Count / 2;
            return sorted[middle];
        }

        /// <summary>
        /// Returns the number of items in the collection.
        /// </summary>
        public static int Count<T>(this IEnumerable<T> items)
        {
            int count = 0;
            using (var enumerator = items.GetEnumerator())
            {
                while (enumerator.MoveNext())
                    ++count;
                return count;
            }
        }

        /// <summary>
        /// Returns true if the list is empty.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            using (var enumerator = items.GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Returns true if the list is empty.
        /// </summary>
        public static bool IsEmpty<T>(this IList<T> items)
        {
            return items.Count == 0;
        }

        /// <summary>
        /// Returns the first item in the list.
        /// </summary>
        public static T First<T>(this IEnumerable<T> items)
        {
            using (var enumerator = items.GetEnumerator())
            {
                if (enumerator.MoveNext())
                    return enumerator.Current;
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Returns the first item in the list.
        /// </summary>
        public static T First<T>(this IList<T> items)
        {
            return items[0];
        }

        /// <summary>
        /// Returns the last item in the list.
        /// </summary>
        public static T Last<T>(this IEnumerable<T> items)
        {
            using (var enumerator = items.GetEnumerator())
            {
                if (enumerator.MoveNext() == false)
                    throw new IndexOutOfRangeException();
                T item;
                do { item = enumerator.Current; } while (enumerator.MoveNext());
                return item;
            }
        }

        /// <summary>
        /// Returns the last item in the list.
        /// </summary>
        public static T Last<T>(this IList<T> items)
        {
            return items[items.Count - 1];
        }

        /// <summary>
        /// Returns an item from the collection.
        /// </summary>
        public static T Any<T>(this IEnumerable<T> items)
        {
            using (var enumerator = items.GetEnumerator())
            {
                if (enumerator.MoveNext())
                    return enumerator.Current;
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Returns true if the collection contains all of the given items.
        /// </summary>
        public static bool ContainsAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                if (!collection.Contains(item))
                    return false;
            return true;
        }

        /// <summary>
        /// Returns true if the collection contains any of the given items.
        /// </summary>
        public static bool ContainsAny<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
                if (collection.Contains(item))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns the index of the smallest value in the collection.
        /// </summary>
        public static int IndexOfMin(this IEnumerable<float> items)
        {
            float min = float.MaxValue;
            int index = -1;
            int i = 0;
            foreach (var item in items)
            {
                if (item < min)
                {
                    min = item;
                    index = i;
                }
                ++i;
            }
            return index;
        }

        /// <summary>
        /// Returns the index of the largest value in the collection.
        /// </summary>
        public static int IndexOfMax(this IEnumerable<float> items)
        {
            float max = float.MinValue;
            int index = -1;
            int i = 0;
            foreach (var item in items)
            {
                if (max < item)
                {
                    max = item;
                    index = i;
                }
                ++i;
            }
            return index;
        }

        /// <summary>
        /// Performs exponential smoothing on a list of values.
        /// </summary>
        public static List<float> Smooth(this IList<float> data, float amount = 0.5f)
        {
            List<float> result = new List<float>();
            Smoothing state = new Smoothing(amount);
            state.Reset(data.First());
            foreach (var item in data)
                result.Add(state.Process(item));
            return result;
        }

        /// <summary>
        /// Clamps data values between min and max.
        /// </summary>
        public static List<float> Clamp(this IList<float> data, float min, float max)
        {
            List<float> result = new List<float>();
            foreach (var item in data)
                result.Add(item.Clamp(min, max));
            return result;
        }

        /// <summary>
        /// Sorts the items and returns the sorted collection.
        /// </summary>
        public static IEnumerable<T> Sorted<T>(this IEnumerable<T> items)
        {
            var list = new List<T>(items);
            list.Sort();
            return list;
        }

        /// <summary>
        /// Returns the value of the item associated with the given key. If none exists, inserts a default 
        /// constructed value and returns it.
        /// </summary>
        public static V GetOrDefault<K, V>(this Dictionary<K, V> dictionary, K key) where V : new()
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, new V());
            return dictionary[key];
        }

        /// <summary>
        /// Returns the value of the item associated with the given key. If none exists, inserts a default 
        /// constructed value and returns it.
        /// </summary>
        public static V GetOrDefault<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue)
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, defaultValue);
            return dictionary[key];
        }

        /// <summary>
        /// Returns a new enumerable collection with the elements of the current collection in reverse order.
        /// </summary>
        public static IEnumerable<T> Reverse<T>(this IEnumerable<T> items)
        {
            return new Stack<T>(items);
        }

        /// <summary>
        /// Returns a new dictionary with the keys and values of the current dictionary swapped.
        /// </summary>
        public static Dictionary<V, K> Reversed<K, V>(this Dictionary<K, V> dictionary) where V : IEquatable<V>
        {
            var result = new Dictionary<V, K>();
            foreach (var item in dictionary)
                result[item.Value] = item.Key;
            return result;
        }

        /// <summary>
        /// Combines the elements of two sequences pairwise using the given map.
        /// </summary>
        public static IEnumerable<TResult> Zip<T1, T2, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TResult> map)
        {
            if (first == null) throw new ArgumentNullException("first");
            if (second == null) throw new ArgumentNullException("second");
            if (map == null) throw new ArgumentNullException("map");

            return ZipIterator(first, second, map);
        }

        static IEnumerable<TResult> ZipIterator<T1, T2, TResult>(IEnumerable<T1> first, IEnumerable<T2> second, Func<T1, T2, TResult> map)
        {
            using (IEnumerator<T1> e1 = first.GetEnumerator())
            using (IEnumerator<T2> e2 = second.GetEnumerator())
                while (e1.MoveNext() && e2.MoveNext())
                    yield return map(e1.Current, e2.Current);
        }
    }
}
