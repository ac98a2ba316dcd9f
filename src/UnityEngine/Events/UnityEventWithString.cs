/*
 * Serializable non-generic UnityEvent taking a string, so Unity can serialize it.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEventWithString : UnityEvent<string> {}
}
