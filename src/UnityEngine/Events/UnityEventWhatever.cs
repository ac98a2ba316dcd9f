/*
 * Serializable non-generic UnityEvent subclasses for Sprite, Song, Strum and strum practice config
 * arguments, so Unity can serialize them and show them in the Inspector.
 */
using System;
using UnityEngine.Events;
using UnityEngine;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEventWithSprite : UnityEvent<Sprite> { }

	[Serializable]
	public class UnityEventWithSong : UnityEvent<Song> {}

	[Serializable]
	public class UnityEventWithStrum : UnityEvent<Strum> {}

	[Serializable]
	public class UnityEventWithStrumPracticeConfig : UnityEvent<StrumPracticeController.Config> {}
}
