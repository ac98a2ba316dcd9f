/*
 * Pool that builds and caches one-minute changes activities per chord set, titled "One Minute
 * Changes with" plus ChordsToTitle.
 */
using Peldevio.Activity;
using System.Collections.Generic;
using Peldevio;

namespace Melnovel
{
	public class OneMinuteChangesExerciseActivityPool : ChordChangeExerciseActivityPool<IOneMinuteChangesExerciseActivity>
	{
		protected override IChordChangeExerciseActivity ActivityForChords(IEnumerable<string> chords)
		{
			// Any call whose chords give the same key returns the activity made first, with that
			// first call's chord order kept in Chords.
			string key = Melnovel.Implementation.ChordChangeExerciseActivity.ChordsToKey(chords);
			if (!CacheContainsActivityForKey(key))
			{
				Melnovel.Implementation.OneMinuteChangesExerciseActivity activity = new Melnovel.Implementation.OneMinuteChangesExerciseActivity()
				{
					Key = (Melnovel.Implementation.ChordChangeExerciseActivity.ChordsToKey(chords)),
					Chords = new List<string>(chords),
					Title = "One Minute Changes with " + ChordsToTitle(chords),
					HistoryManager = HistoryManager
				};
				CacheActivity(activity);
			}

			return CachedActivityForKey(key) as IChordChangeExerciseActivity;
		}
	}
}
