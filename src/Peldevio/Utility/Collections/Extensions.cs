/*
 * Extension methods for statistics over float sequences, plus small helpers for enumerables, lists
 * and dictionaries. Several operations have two overloads: an IList one that uses Count or the
 * indexer, and an IEnumerable one that walks an enumerator once. An argument typed as a list binds
 * to the IList form. No state is shared, though GetOrDefault and Add write into the dictionary
 * passed in.
 */
using System.Collections.Generic;
using System;

namespace Peldevio.Utility.Collections
{
	public static class Extensions 
    {

		#region Mean 

		/// <summary>
		/// An empty list gives 0/0, which is NaN for float division rather than an exception.
		/// </summary>
		public static float Mean(this IList<float> items) 
		{
			float sum = 0.0f;

			foreach(var item in items)
			{
				sum += item;
			}

			return sum / items.Count;
		}

		public static float Mean(this IEnumerable<float> items) 
		{
			float sum = 0.0f;
			float count = 0.0f;

			foreach(var item in items)
			{
				sum += item;
				count += 1.0f;
			}

			return sum / count;
		}

		/// <summary>
		/// Like Select, followed by Mean. Except faster because it avoids Iterator allocation. 
		/// </summary>
		/// <returns>The mean.</returns>
		/// <param name="list">List.</param>
		/// <param name="map">Map.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static float Mean<T>(this IList<T> list, Func<T, float> map)
		{
			float sum = 0.0f;

			foreach(var item in list)
			{
				sum += map(item);
			}

			return sum / list.Count;
		}

		#endregion

		#region Median

		public static float Median(this IEnumerable<float> items)
		{
			var list = new List<float>(items);
			list.Sort();

			// Rounds half the last index up: 5 items give 2.0+0.5, so index 2, the true middle; 4
			// items give 1.5+0.5, so index 2, the upper middle. Empty input throws at the indexer.
			int i = (int)((list.Count - 1) / 2.0f + 0.5f);

			return list[i];
		}

		#endregion

		#region Count

		public static int Count<T>(this IEnumerable<T> items)
		{
			int c = 0;
			foreach (var item in items) {
				c += 1;
			}
			return c;
		}

		#endregion

		#region Empty

		public static bool IsEmpty<T>(this IEnumerable<T> items)
		{
			// One MoveNext is enough, so the whole sequence is never walked.
			using (var enumerator = items.GetEnumerator ()) {
				return !enumerator.MoveNext();
			}
		}

		public static bool IsEmpty<T>(this IList<T> items)
		{
			return items.Count == 0;
		}

		#endregion

		#region First

		public static T First<T>(this IEnumerable<T> items)
		{
			using (var enumerator = items.GetEnumerator ()) {

				if (enumerator.MoveNext ()) {
					return enumerator.Current;
				} 

				throw new IndexOutOfRangeException();
			}
		}

		public static T First<T>(this IList<T> items)
		{
			return items[0];
		}

		#endregion

		#region Last

		public static T Last<T>(this IEnumerable<T> items)
		{
			using (var enumerator = items.GetEnumerator ()) {

				if (!enumerator.MoveNext ()) {
					throw new IndexOutOfRangeException ();
				}

				T result;

				// Keeps the latest element read until MoveNext fails.
				do
				{
					result = enumerator.Current;
				} while(enumerator.MoveNext ());

				return result;
			}
		}

		public static T Last<T>(this IList<T> items)
		{
			return items[items.Count - 1];
		}


		#endregion

		#region Any

		/// <summary>
		/// Behaves exactly as First: it returns the first element, or throws
		/// IndexOutOfRangeException when empty.
		/// </summary>
		public static T Any<T>(this IEnumerable<T> items)
		{
			using (var enumerator = items.GetEnumerator ()) {

				if (enumerator.MoveNext ()) {
					return enumerator.Current;
				} 

				throw new IndexOutOfRangeException();
			}
		}

		#endregion

		#region Contains

		public static bool ContainsAll<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			// An empty items sequence gives true here but false from ContainsAny.
			foreach (var item in items) {
				if (!collection.Contains (item)) {
					return false;
				}
			}
			return true;
		}

		public static bool ContainsAny<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items) {
				if (collection.Contains (item)) {
					return true;
				}
			}
			return false;
		}

		#endregion

		#region IndexOfMin/Max

		public static int IndexOfMin(this IEnumerable<float> items)
		{
			// The strict comparison keeps the earliest of tied minima; -1 means the input was
			// empty or no value was below float.MaxValue, such as all NaN.
			var min = float.MaxValue;
			var minIndex = -1;
			var currIndex = 0;

			foreach (var v in items) {

				if (v < min) {
					min = v;
					minIndex = currIndex;
				}

				currIndex += 1;
			}

			return minIndex;
		}

		public static int IndexOfMax(this IEnumerable<float> items)
		{
			// float.MinValue is the most negative finite float, so the same -1 and first-tie rules
			// as IndexOfMin hold.
			var max = float.MinValue;
			var maxIndex = -1;
			var currIndex = 0;

			foreach (var v in items) {

				if (max < v) {
					max = v;
					maxIndex = currIndex;
				}

				currIndex += 1;
			}

			return maxIndex;
		}


		#endregion

		#region Stats

		public static List<float> Smooth(this IList<float> data, float amount = 0.5f)
		{
			var result = new List<float>();

			var smoothing = new Smoothing(amount);

			// Seeding with the first value and then processing every element, that one included,
			// yields one output per input; an empty list throws here.
			smoothing.Reset(data.First ());

			foreach(var f in data)
			{
				result.Add(smoothing.Process(f));
			}

			return result;
		}

		public static List<float> Clamp(this IList<float> data, float min, float max)
		{
			var result = new List<float> ();

			foreach (var d in data) {
				// Builds a new list, so data is left unchanged.
				result.Add (Peldevio.Utility.Extensions.Clamp(d, min, max));
			}

			return result;
		}

		#endregion

		#region Sorted

		public static IEnumerable<T> Sorted<T>(this IEnumerable<T> items)
		{
			// Returns a sorted copy using the default comparer, leaving the input order untouched.
			var list = new List<T> (items);
			list.Sort ();
			return list;
		}

		#endregion

		#region GetOrDefault

		public static V GetOrDefault<K, V>(this Dictionary<K, V> dictionary, K key) where V : new()
		{
			// Missing keys are inserted, so a new V made here is the same instance later lookups
			// return.
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add (key, new V ());
			}
			return dictionary [key];
		}

		public static V GetOrDefault<K, V>(this Dictionary<K, V> dictionary, K key, V defaultValue) 
		{
			if (!dictionary.ContainsKey(key))
			{
				dictionary.Add (key, defaultValue);
			}
			return dictionary[key];
		}

		#endregion

		#region Dictionary Add 

		public static void Add<K,V>(this Dictionary<K,V> lhs, Dictionary<K,V> rhs)
		{
			foreach (var kvp in rhs) {
				// On a shared key the rhs value overwrites the lhs value rather than throwing.
				lhs [kvp.Key] = kvp.Value;
			}
		}

		#endregion

        #region Reversed
        public static IEnumerable<T> Reverse<T>( this IEnumerable<T> items )
        {
            // A Stack enumerates top-first, giving last-to-first order; the input is copied
            // eagerly when this is called.
            return new Stack<T>(items);
        }
        #endregion

        #region Reverse Dictionary
        public static Dictionary<V, K> Reversed<K, V>(this Dictionary<K, V> dictionary) where V : System.IEquatable<V>
        {
            var result = new Dictionary<V, K>();

            foreach (var kvp in dictionary)
            {
                // Keys that share a value overwrite one another, so only the last one enumerated
                // survives.
                result[kvp.Value] = kvp.Key;
            }

            return result;
        }
        #endregion

        #region Zip
        public static IEnumerable<TResult> Zip<T1, T2, TResult>(this IEnumerable<T1> first, IEnumerable<T2> second, System.Func<T1, T2, TResult> map)
        {
            // The checks sit outside the iterator so a null throws at call time, not at the first
            // MoveNext.
            if (first == null)
                throw new ArgumentNullException("first");
            if (second == null)
                throw new ArgumentNullException("second");
            if (map == null)
                throw new ArgumentNullException("map");

            return ZipIterator<T1, T2, TResult>(first, second, map);
        }

        private static IEnumerable<TResult> ZipIterator<T1, T2, TResult>(IEnumerable<T1> first, IEnumerable<T2> second, System.Func<T1, T2, TResult> map)
        {
            // Stops when either sequence ends, and e2 is no longer advanced once first is done:
            // lengths 3 and 5 give 3 results.
            using (IEnumerator<T1> e1 = first.GetEnumerator())
                using (IEnumerator<T2> e2 = second.GetEnumerator())
                    while (e1.MoveNext() && e2.MoveNext())
                        yield return map(e1.Current, e2.Current);
        }
        #endregion
    }
}
