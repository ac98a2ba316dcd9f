/*
 * Debug logging wrappers whose calls are compiled out unless a listed symbol is defined where they
 * are called; each wraps the text in newlines before passing it to Unity's console.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Peldevio.Utility
{
	public static class Log
	{
		const string Prefix  = "\n";
		const string Postfix = "\n";

		/// <summary>
		/// UTILITY_LOG_MESSAGE enables Message, Format and Attention, DETAIL adds Detail, WARNING
		/// and ERROR switch on only their own level, and ALL enables everything.
		/// </summary>
		[ Conditional( "UTILITY_LOG_MESSAGE" ), Conditional( "UTILITY_LOG_DETAIL" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Message( string message )
		{
			Debug.Log( Prefix + message + Postfix );
		}

		[ Conditional( "UTILITY_LOG_MESSAGE" ), Conditional( "UTILITY_LOG_DETAIL" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Format( string message, params object[] args )
		{
			// Prefix and Postfix are added before formatting, so braces in message still act as
			// placeholders for args.
			Debug.LogFormat( Prefix + message + Postfix, args );
		}

		[ Conditional( "UTILITY_LOG_DETAIL" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Detail( string message )
		{
			Debug.Log( Prefix + message + Postfix );
		}

		[ Conditional( "UTILITY_LOG_ATTENTION" ), Conditional( "UTILITY_LOG_MESSAGE" ), Conditional( "UTILITY_LOG_DETAIL" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Attention( string message )
		{
			Debug.Log( "---------------------------------------------------------------------------\n|\n|\t" + message + "\n|\n---------------------------------------------------------------------------\n" );
		}

		[ Conditional( "UTILITY_LOG_WARNING" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Warning( string message )
		{
			Debug.LogWarning( Prefix + message + Postfix );
		}

		[ Conditional( "UTILITY_LOG_ERROR" ), Conditional( "UTILITY_LOG_ALL" ) ]
		public static void Error( string message )
		{
			Debug.LogError( Prefix + message + Postfix );
		}

		/// <summary>
		/// Runs only in the editor or in development builds, whatever UTILITY_LOG symbols are
		/// defined.
		/// </summary>
		[ Conditional( "UNITY_EDITOR" ), Conditional( "DEVELOPMENT_BUILD" ) ]
		public static void Development( string message )
		{
			Debug.Log( Prefix + message + Postfix );
		}
	}
}
