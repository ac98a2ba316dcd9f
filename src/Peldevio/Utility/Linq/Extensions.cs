/*
 * Minimum, maximum and sum over float sequences, one pass each; an empty sequence yields
 * float.MaxValue, float.MinValue and 0 respectively.
 */
using System.Collections.Generic;

namespace Peldevio.Utility.Linq
{
	public static class Extensions
	{
		public static float Min( this IEnumerable<float> items )
		{
			var result = float.MaxValue;
			foreach ( var item in items )
			{
				if ( result > item ) { result = item; }
			}
			return result;
		}

		public static float Max( this IEnumerable<float> items )
		{
			// float.MinValue is the most negative finite float, so any finite item replaces it.
			var result = float.MinValue;
			foreach ( var item in items )
			{
				if ( result < item ) { result = item; }
			}
			return result;
		}

		public static float Sum( this IEnumerable<float> items )
		{
			float result = 0f;
			foreach ( var item in items )
			{
				result += item;
			}
			return result;
		}
	}
}
