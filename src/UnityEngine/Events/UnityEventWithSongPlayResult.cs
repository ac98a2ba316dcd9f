/*
 * Serializable non-generic UnityEvent taking a song play result, for Unity serialization.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    [Serializable]
	public class UnityEventWithSongPlayResult : UnityEvent<SongPlayResult.IResult> {}
}
