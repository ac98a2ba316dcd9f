/*
 * Result for a song play that adds an integer Assessment to the inherited configuration, timestamp
 * and duration, all of which ToString prints.
 */
using Peldevio.Activity;
using Peldevio.Utility.Collections;

namespace Melnovel.Implementation
{
	public class SongPlayActivityResult : ConfigurationActivityResult
	{
		public SongPlayActivityResult()
		{
		}

        public int Assessment { get; set; }

        public override string ToString()
        {
            return string.Format("[SongPlayActivityResult: Assessment={0}, Configuration={1}, Timestamp={2}, Duration={3}]", Assessment, Configuration, Timestamp, Duration);
        }
    }
}
