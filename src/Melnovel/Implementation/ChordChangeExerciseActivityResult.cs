/*
 * Result for a chord change exercise that adds a ChordsPerMinute count to the inherited
 * configuration, timestamp and duration, all four of which ToString shows.
 */
using Peldevio.Activity;

namespace Melnovel.Implementation
{
	public class ChordChangeExerciseActivityResult : ConfigurationActivityResult
	{
		public ChordChangeExerciseActivityResult()
		{
		}

        public int ChordsPerMinute { get; set; }

        public override string ToString()
        {
            return string.Format("[ChordChangeExerciseActivityResult: ChordsPerMinute={0}, Configuration={1}, Timestamp={2}, Duration={3}]", ChordsPerMinute, Configuration, Timestamp, Duration);
        }
    }
}
