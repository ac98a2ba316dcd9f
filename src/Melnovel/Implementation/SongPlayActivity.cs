/*
 * Song play activity whose id, title and description are read through from the assigned Song, so
 * Song must be set before any of them is read.
 */
using System.Collections;
using System.Collections.Generic;
using Peldevio.Activity;
using Peldevio.Utility.Collections;

namespace Melnovel.Implementation
{
	public class SongPlayActivity : BasicActivity<SongPlayActivityResult>, Peldevio.ISongPlayActivity
	{
		public SongPlayActivity()
		{
		}

        public string Id => Song.songIdInList;

        public override string Title => Song.title;

        public override string Description => Song.artist;

        public IList<string> Chords
        {
            get
            {
                // The list is built once, on first read, by mapping Song.chordNames through
                // ChordService.ChordForCurrentChordLevel. Later changes to Song or the chord level
                // are not reflected, and callers get a read-only view.
                if (chords == null)
                {
                    chords = new List<string>();
                    foreach (var chord in Song.chordNames)
                    {
                        chords.Add(ChordService.ChordForCurrentChordLevel(chord));
                    }
                }
                return chords.AsReadOnly();
            }
        }

        public Song Song { get; set; }
        private List<string> chords;

        public override string ToString()
        {
            return string.Format("[SongPlayActivity: Id={0}, Title='{1}', Description='{2}', Chords={3}, Song={4}]", Id, Title, Description, Peldevio.Utility.Extensions.Join(", ", Chords, null), Song);
        }
    }
}
