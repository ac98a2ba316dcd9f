using System;
using System.Collections.Generic;

using Utility;

/// <summary>
/// Provides extensions to make using Linq a wonderful experience.
/// </summary>
namespace Utility.Collections.Linq
{
    public static class Extensions
    {
        /// <summary>
        /// Returns true if the list contains the given item.
        /// </summary>
        public static bool Contains<T>(this IEnumerable<T> items, T item)
        {
            foreach (var i in items) {
                if (item == null ? i == null : item.Equals(i))
                    return true;
            }
            return false;
        }
    }
}
