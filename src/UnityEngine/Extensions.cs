/*
 * Adds a StartCoroutine overload that runs a coroutine through a wrapper; any exception thrown
 * while the coroutine is advanced goes to a callback, and the coroutine then ends.
 */
using System;
using UnityEngine;
using System.Collections;

namespace UnityEngine
{
    public static class Extensions
    {
        public static Coroutine StartCoroutine(this MonoBehaviour monoBehaviour, IEnumerator enumerator, Action<Exception> exception)
        {
            return monoBehaviour.StartCoroutine(WrapCoroutineCatchingExeptions(enumerator, exception));
        }

        private static IEnumerator WrapCoroutineCatchingExeptions(IEnumerator enumerator, Action<Exception> exception)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }

                    current = enumerator.Current;
                }
                catch (Exception ex)
                {
                    exception(ex);
                    break;
                }

                // The yield sits outside the try because C# forbids yield return inside a try
                // block that has a catch clause.
                yield return current;
            }
        }
    }
}
