/*
 * Pool that builds and caches chord beat exercise activities, one per chord set, under the key
 * from ChordsToKey.
 */
using Peldevio.Activity;
using System.Collections.Generic;
using Peldevio;

namespace Melnovel
{
	public class ChordBeatExerciseActivityPool : ChordChangeExerciseActivityPool<Peldevio.IChordBeatExerciseActivity>
	{
		protected override IChordChangeExerciseActivity ActivityForChords(IEnumerable<string> chords)
		{
			// Chords keeps the caller's order while the key goes through ChordsToKey, so a later
			// call that yields the same key gets the first activity back with its title and chord
			// order unchanged.
			string key = Melnovel.Implementation.ChordChangeExerciseActivity.ChordsToKey(chords);
			if (!CacheContainsActivityForKey(key))
			{
				Melnovel.Implementation.ChordBeatExerciseActivity activity = new Melnovel.Implementation.ChordBeatExerciseActivity()
				{
					Key = (Melnovel.Implementation.ChordChangeExerciseActivity.ChordsToKey(chords)),
					Chords = new List<string>(chords),
					Title = "Chord Beat Exercise with " + ChordsToTitle(chords),
					HistoryManager = HistoryManager
				};
				CacheActivity(activity);
			}

            return CachedActivityForKey(key) as IChordChangeExerciseActivity;
		}
	}
}
