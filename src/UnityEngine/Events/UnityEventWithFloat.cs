/*
 * Serializable non-generic UnityEvent taking a float, so Unity can serialize it.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEventWithFloat : UnityEvent<float> {}
}
