/*
 * Serializable non-generic UnityEvent taking an int, so Unity can serialize it.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEventWithInt : UnityEvent<int> {}
}
