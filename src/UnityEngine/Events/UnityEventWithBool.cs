/*
 * Serializable non-generic UnityEvent taking a bool, so Unity can serialize it.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEventWithBool : UnityEvent<bool> {}
}
