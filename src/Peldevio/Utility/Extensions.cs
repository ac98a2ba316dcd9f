/*
 * Static, stateless extension helpers: clamping numbers, stripping a leading "the" so titles sort
 * by their next word, joining sequences and dictionaries into delimited text, splitting on several
 * characters, dropping sub-second ticks, and hashing strings to lowercase hex SHA-256.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Peldevio.Utility
{
	public static class Extensions
	{
		#region Number

		/// <summary>
		/// The lower bound is checked first, so 7.Clamp(0, 5) gives 5 and -2.Clamp(0, 5) gives 0.
		/// </summary>
		public static int    Clamp( this int   value, int   min, int   max ) { if ( value < min ) { value = min; } else if ( value > max ) { value = max; } return value; }
		public static float  Clamp( this float value, float min, float max ) { if ( value < min ) { value = min; } else if ( value > max ) { value = max; } return value; }

		#endregion

		#region String

		public static string SortableTitle( this string title )
		{
			// A whitespace character must follow "the", so "The Cave" becomes "Cave" but "Theatre"
			// is kept; the length test leaves "The " itself unchanged.
			if ( title.Length > 4 && title.StartsWith( "the", StringComparison.OrdinalIgnoreCase ) && Char.IsWhiteSpace( title, 3 ) )
			{
				title = title.Substring( 4 ).Trim();
			}

			return title;
		}

		public delegate string ToStringConverter<T>( T item );
		public static string Join<T>( this string delimiter, IEnumerable<T> items, ToStringConverter<T> toString = null )
		{
			var builder = new StringBuilder();
			using ( var enumerator = items.GetEnumerator() )
			{
				// Only later items get the delimiter first, so joining 1, 2, 3 with ", " gives "1,
				// 2, 3", and an empty sequence gives an empty string.
				if ( enumerator.MoveNext() )
				{
					builder.Append( toString != null ? toString( enumerator.Current ) : enumerator.Current.ToString() );
				}

				while ( enumerator.MoveNext() )
				{
					builder.Append( delimiter ).Append( toString != null ? toString( enumerator.Current ) : enumerator.Current.ToString() );
				}
			}

			return builder.ToString();
		}

		public static string Join<K, V>( this string delimiter, Dictionary<K, V> items, ToStringConverter<K> keyToString = null, ToStringConverter<V> valueToString = null )
		{
			var builder = new StringBuilder();
			// Writes key:value pairs in key enumeration order, looking each value up through the
			// indexer.
			using ( var enumerator = items.Keys.GetEnumerator() )
			{
				if ( enumerator.MoveNext() )
				{
					builder.Append( keyToString != null ? keyToString( enumerator.Current ) : enumerator.Current.ToString() );
					builder.Append( ":" );
					builder.Append( valueToString != null ? valueToString( items[ enumerator.Current ] ) : items[ enumerator.Current ].ToString() );
				}

				while ( enumerator.MoveNext() )
				{
					builder.Append( delimiter );
					builder.Append( keyToString != null ? keyToString( enumerator.Current ) : enumerator.Current.ToString() );
					builder.Append( ":" );
					builder.Append( valueToString != null ? valueToString( items[ enumerator.Current ] ) : items[ enumerator.Current ].ToString() );
				}
			}

			return builder.ToString();
		}

		public static IList<string> Split( this string str, string separator )
		{
			// Every separator character splits on its own: "a,b;c" split by ",;" yields a, b and
			// c.
			return str.Split( separator.ToCharArray() );
		}

		#endregion

		#region Time

		public static DateTime TruncateToSeconds( this DateTime dateTime )
		{
			// Removing the tick remainder turns 12:00:05.750 into 12:00:05.000.
			return dateTime.AddTicks( -dateTime.Ticks % TimeSpan.TicksPerSecond );
		}

		#endregion

		#region Security

		public static string EncryptSHA256( this string input )
		{
			var algorithm = new SHA256Managed();
			var builder = new StringBuilder();

			// Each of the 32 hash bytes becomes two lowercase hex digits, giving a 64-character
			// string.
			byte[] hash = algorithm.ComputeHash( Encoding.UTF8.GetBytes( input ), 0, Encoding.UTF8.GetByteCount( input ) );
			foreach ( byte b in hash )
			{
				builder.Append( b.ToString( "x2" ) );
			}

			return builder.ToString();
		}

		#endregion
	}
}
