/*
 * Serializable non-generic UnityEvent taking a Color, so Unity can serialize it.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEventWithColor : UnityEvent<Color> { }
}
