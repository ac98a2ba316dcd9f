/*
 * Serializable non-generic UnityEvent taking a chord practice result, for Unity serialization.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    [Serializable]
	public class UnityEventWithChordPracticeResult : UnityEvent<ChordPracticeResult.IResult> {}
}
