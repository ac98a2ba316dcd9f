/*
 * Serializable non-generic UnityEvent taking a strum practice result, for Unity serialization.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    [Serializable]
	public class UnityEventWithStrumPracticeResult : UnityEvent<StrumPracticeResult.IResult> {}
}
