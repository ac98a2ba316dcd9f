using System.Collections.Generic;

public class SongRow
{
	public float startBeat;
	public float lengthInBeats;
	public List<Chord> chords = new List<Chord>();
	public List<LyricWord> lyrics = new List<LyricWord>();
	public string lyricsString = string.Empty;
	public string lyricsStringLimited = string.Empty;
}
