/*
 * Linear search for an item in any sequence, using the item's own Equals and stopping at the first
 * match.
 */
using System.Collections.Generic;

namespace Peldevio.Utility.Collections.Linq
{
	public static class Extensions
	{

		#region Contains

		public static bool Contains<T>(this IEnumerable<T> items, T item)
		{
			foreach (var v in items) {
				if (item == null ? v == null : item.Equals (v)) {
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
