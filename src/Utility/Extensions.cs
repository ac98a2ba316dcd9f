using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Utility;

namespace Utility {
    /// <summary>
    /// General collection of useful extensions.
    /// </summary>
    public static class Extensions {

        /// <summary>
        /// Clamps the given value between the given minimum integer and maximum integer values.
        /// </summary>
        /// <param name="value">The integer to be bounded.</param>
        /// <param name="min">The minimum integer to allow.</param>
        /// <param name="max">The maximum integer to allow.</param>
        /// <returns>The bound integer.</returns>
        public static int Clamp(this int value, int min, int max) {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
            return value;
        }


        /// <summary>
        /// Clamps the given value between the given minimum float and maximum float values.
        /// </summary>
        /// <param name="value">The value to be bounded.</param>
        /// <param name="min">The minimum value to allow.</param>
        /// <param name="max">The maximum value to allow.</param>
        /// <returns>The bound value.</returns>
        public static float Clamp(this float value, float min, float max) {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
            return value;
        }

        /// <summary>
        /// Returns a title without the leading "the", or the original title.
        /// </summary>
        public static string SortableTitle(this string title) {
            if (title.Length > 4 && title.StartsWith("the", StringComparison.OrdinalIgnoreCase) && Char.IsWhiteSpace(title, 3))
                title = title.Substring(4).Trim();
            return title;
        }

        /// <summary>
        /// Concatenates the members of a collection, using the specified separator between each member. Uses the 
        /// provided converter to convert the items to strings.
        /// </summary>
        public static string Join<T>(this string delimiter, IEnumerable<T> items, ToStringConverter<T> toString = null) {
            var result = new StringBuilder();
            using (var enumerator = items.GetEnumerator()) {
                if (enumerator.MoveNext())
                    result.Append(toString != null ? toString(enumerator.Current) : enumerator.Current.ToString());
                while (enumerator.MoveNext())
                    result.Append(delimiter).Append(toString != null ? toString(enumerator.Current) : enumerator.Current.ToString());
            }
            return result.ToString();
        }

        /// <summary>
        /// Concatenates the members of a dictionary, using the specified separator between each member. Uses the 
        /// provided converter to convert the items to strings.
        /// </summary>
        public static string Join<K, V>(this string delimiter, Dictionary<K, V> items, ToStringConverter<K> keyToString = null, ToStringConverter<V> valueToString = null) {
            var result = new StringBuilder();
            using (var enumerator = items.Keys.GetEnumerator()) {
                if (enumerator.MoveNext()) {
                    result.Append(keyToString != null ? keyToString(enumerator.Current) : enumerator.Current.ToString());
                    result.Append(":");
                    result.Append(valueToString != null ? valueToString(items[enumerator.Current]) : items[enumerator.Current].ToString());
                }
                while (enumerator.MoveNext()) {
                    result.Append(delimiter);
                    result.Append(keyToString != null ? keyToString(enumerator.Current) : enumerator.Current.ToString());
                    result.Append(":");
                    result.Append(valueToString != null ? valueToString(items[enumerator.Current]) : items[enumerator.Current].ToString());
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Splits the source string at any of the characters in the separator string.
        /// </summary>
        public static IList<string> Split(this string str, string separator) {
            return str.Split(separator.ToCharArray());
        }

        /// <summary>
        /// Truncates the given date time to (the previous) whole seconds.
        /// </summary>
        public static DateTime TruncateToSeconds(this DateTime dateTime) {
            return dateTime.AddTicks(-(dateTime.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Delegate used for converting objects to strings.
        /// </summary>
        public delegate string ToStringConverter<T>(T item);
    }
}
