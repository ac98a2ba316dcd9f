/*
 * Chord change exercise activity that holds its chord list, with static helpers that turn a chord
 * list into the comma-joined key the pools cache under and split such a key back into chords.
 */
#define UTILITY_LOG_ERROR

using Peldevio.Utility.Collections;
using System.Collections.Generic;
using System.Linq;
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class ChordChangeExerciseActivity : BasicActivity<Melnovel.Implementation.ChordChangeExerciseActivityResult>, Peldevio.IChordChangeExerciseActivity
	{
		public ChordChangeExerciseActivity()
		{
		}

        public IList<string> Chords { get; set; }

        public static string ChordsToKey(IEnumerable<string> chords)
        {
            // The join runs over chords.Sorted(), so the key follows that order rather than the
            // caller's.
            return Peldevio.Utility.Extensions.Join(",", chords.Sorted(), null);
        }

        public static IList<string> KeyToChords(string key)
        {
            return Peldevio.Utility.Extensions.Split(key, ",");
        }

        public override string ToString()
        {
            return string.Format("[ChordChangeExerciseActivity: Title='{0}', Description='{1}', Key='{2}', Chords={3}]", Title, Description, Key, Peldevio.Utility.Extensions.Join(", ", Chords, null));
        }
    }
}
