/*
 * Holds a named group of songs in two lists: every added song, and the subset chosen by the last
 * SetFilter. AddSong and a filter with no criteria reset the subset to a copy of all songs.
 * GetSongs and NumSongs read the subset, while Songs, lookups and sorting use the full list. The
 * downloaded flag is copied into each song's isOwned, for existing songs and for later adds.
 */
using System.Collections.Generic;
using Utility;

/// <summary>
/// Container for categories which songs belong to.
/// </summary>
public class SongCategory
{
	private string name_ = string.Empty;

	private List<Song> allSongs_ = new List<Song>();
	private List<Song> filteredSongs_ = new List<Song>();
	public bool isFreeCategory = false;
	private bool isDownloaded = false;

	public bool loadingCategory;

	public string Name
	{
		get { return GetName(); }
	}

	public IList<Song> Songs
	{
		// Read-only view of the full, unfiltered list.
		get { return GetAllSongs().AsReadOnly(); }
	}

	public bool IsAvailableOffline { get; set; }

	public void SetName(string name)
	{
		name_ = name;
	}

	public void SetDownloaded(bool isDled)
	{
		isDownloaded = isDled;
		foreach (Song song in allSongs_)
		{
			song.isOwned = isDownloaded;
		}
	}

	public bool IsFree()
	{
		if (allSongs_ != null)
		{
			// A downloaded or empty category counts as free; otherwise the first song's isFree
			// decides for the whole category.
			if (isDownloaded || allSongs_.Count == 0) return true;
			return allSongs_[0].isFree;
		}
		return false;
	}

	public bool IsDownloaded()
	{
		return isDownloaded;
	}

	public void AddSong(Song song)
	{
		song.isOwned = isDownloaded;
		allSongs_.Add(song);

		filteredSongs_ = new List<Song>(allSongs_);
	}

	public void OrderCategoryByArtist()
	{
		// Only the full list is sorted; the filtered list keeps its old order until the next
		// AddSong or SetFilter.
		allSongs_.Sort((x, y) =>
		{
			int sort = string.Compare(x.artist.SortableTitle(), y.artist.SortableTitle());
			if (sort != 0) return sort;
			return string.Compare(x.title.SortableTitle(), y.title.SortableTitle());
		});
	}

	/// <summary>
	/// Chords are compared after ChordService.SimplifiedChord, so filter entries must already be in
	/// that simplified form.
	/// </summary>
	private bool IsIncludedByChords(Song song, ICollection<string> chordFilter)
	{
		// collect the simplified chords of the song (like we do while indexing chords),
		// then reject the song as soon as it uses any chord from the chord filter
		HashSet<string> chordSet = new HashSet<string>();
		foreach (string chord in song.chordNames)
		{
			chordSet.Add(ChordService.SimplifiedChord(chord));
		}

		foreach (var chord in chordFilter)
		{
			if (chordSet.Contains(chord))
			{
				return false;
			}
		}

		// no filtered chord used, accept song!
		return true;
	}

	private bool IsIncludedByText(Song song, string lowercaseFilter)
	{
		// Case-insensitive substring match on artist or title; the caller passes the filter
		// already lower-cased.
		return song.artist.ToLower().Contains(lowercaseFilter) || song.title.ToLower().Contains(lowercaseFilter);
	}

	// to enable pro search, call SetFilter ('' '' true) );
	public void SetFilter(string textFilter, ICollection<string> chordFilter, bool onlyProChords = false)
	{
		// A null text filter counts as empty. chordFilter must not be null, since its Count is
		// read.
		string lowercaseFilter = textFilter != null ? textFilter.ToLower() : string.Empty;

		if (string.IsNullOrEmpty(textFilter) && chordFilter.Count == 0 && !onlyProChords )
		{
			filteredSongs_ = new List<Song>(allSongs_);
			return;
		}

		// Cleared in place, so a list obtained earlier from GetSongs changes too.
		filteredSongs_.Clear();

		if (string.IsNullOrEmpty(textFilter) && chordFilter.Count == 0 && onlyProChords == true )
		{
			foreach (Song song in allSongs_)
			{
				if (song.chordLevel == ChordLevel.Advanced)
				{
					filteredSongs_.Add(song);
				}
			}
		} else if(string.IsNullOrEmpty(textFilter))
		{
			// Each branch applies the text test, the chord test or both, and onlyProChords then
			// keeps only Advanced songs. For example, text "ab" with no chords keeps songs whose
			// artist or title contains "ab".
			foreach (Song song in allSongs_)
			{
				if (IsIncludedByChords(song, chordFilter))
				{
					if (onlyProChords)
					{
						if (song.chordLevel == ChordLevel.Advanced)
							filteredSongs_.Add(song);
					} else
						filteredSongs_.Add(song);
				}
			}
		}
		else if (chordFilter.Count == 0)
		{
			foreach (Song song in allSongs_)
			{
				if (IsIncludedByText(song, lowercaseFilter))
				{
					if (onlyProChords)
					{
						if (song.chordLevel == ChordLevel.Advanced)
							filteredSongs_.Add(song);
					} else
						filteredSongs_.Add(song);
				}
			}
		}
		else
		{
			foreach (Song song in allSongs_)
			{
				if (IsIncludedByText(song, lowercaseFilter) && IsIncludedByChords(song, chordFilter))
				{
					if (onlyProChords)
					{
						if (song.chordLevel == ChordLevel.Advanced)
							filteredSongs_.Add(song);
					} else
						filteredSongs_.Add(song);
				}
			}
		}
	}

	public bool Contains(string id)
	{
		foreach (Song song in allSongs_)
		{
			if (song.songIdInList == id)
			{
				return true;
			}
		}
		return false;
	}

	public Song GetSong(string id)
	{
		// Searches the full list and yields null when no songIdInList matches.
		Song song = allSongs_.Find(
			delegate (Song p)
			{
				return p.songIdInList == id;
			}
		);
		return (song != null) ? song : null;
	}

	public Song GetSongByTitle(string title)
	{
		// Exact, case-sensitive title match; the first match wins, otherwise null.
		Song song = allSongs_.Find(
			delegate (Song p)
			{
				return p.title == title;
			}
		);
		return (song != null) ? song : null;
	}

	public string GetName()
	{
		return name_;
	}

	public List<Song> GetSongs()
	{
		// The live filtered list, not a copy.
		return filteredSongs_;
	}

	public int NumSongs()
	{
		return filteredSongs_.Count;
	}

	public List<Song> GetAllSongs()
	{
		return allSongs_;
	}
}
