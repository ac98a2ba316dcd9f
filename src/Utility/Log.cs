/*
 * Wraps Unity's Debug logging and appends a newline to each message. Because of the Conditional
 * attributes, calls to each method, and their argument expressions, are left out of a build unless
 * one of its listed symbols is defined at the call site. UTILITY_LOG_ALL enables every method
 * except Development. UTILITY_LOG_MESSAGE enables Message and Format, and UTILITY_LOG_DETAIL
 * enables those plus Detail. The warning and error symbols enable their own method, and
 * Development runs only in the editor or in development builds.
 */
using UnityEngine;
using System.Diagnostics;

namespace Utility
{
    public static class Log
    {
        [Conditional("UTILITY_LOG_MESSAGE")]
        [Conditional("UTILITY_LOG_DETAIL")]
        [Conditional("UTILITY_LOG_ALL")]
        public static void Message(string message)
        {
            UnityEngine.Debug.Log(message + "\n");
        }

        [Conditional("UTILITY_LOG_MESSAGE")]
        [Conditional("UTILITY_LOG_DETAIL")]
        [Conditional("UTILITY_LOG_ALL")]
        public static void Format(string message, params object[] args)
        {
            UnityEngine.Debug.LogFormat(message + "\n", args);
        }

        [Conditional("UTILITY_LOG_DETAIL")]
        [Conditional("UTILITY_LOG_ALL")]
        public static void Detail(string message)
        {
            UnityEngine.Debug.Log(message + "\n");
        }

        [Conditional("UTILITY_LOG_WARNING")]
        [Conditional("UTILITY_LOG_ALL")]
        public static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning(message + "\n");
        }

        [Conditional("UTILITY_LOG_ERROR")]
        [Conditional("UTILITY_LOG_ALL")]
        public static void Error(string message)
        {
            UnityEngine.Debug.LogError(message + "\n");
        }

        [Conditional("UNITY_EDITOR")]
        [Conditional("DEVELOPMENT_BUILD")]
        public static void Development(string message)
        {
            UnityEngine.Debug.Log(message + "\n");
        }
    }
}
