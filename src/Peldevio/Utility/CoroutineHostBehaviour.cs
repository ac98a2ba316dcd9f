using Peldevio.Utility;
using UnityEngine;

namespace Peldevio.Utility
{
    /// <summary>
    /// Provides access to generic coroutine functionality via the
    /// static method StartCoroutine().
    /// Should be configured to run super early.
    ///
    /// When integrating audio sound effects the engine did not like
    /// the usage of coroutines inside a ScriptableObject. The approach
    /// taken in this site: http://answers.unity3d.com/questions/442990/calling-startcoroutine-from-a-scriptableobject.html
    /// did not work.
    ///
    /// An ugly solution was concocted in this thread:
    /// http://answers.unity3d.com/questions/565120/coroutine-in-a-scriptable-object.html
    ///
    /// This was tidied up and to allow for over the top reuse.
    /// </summary>
    public class CoroutineHostBehaviour : SingletonBehaviour<CoroutineHostBehaviour>
    {
    }
}
