/// <summary>
/// Holds one lyric word with its start, length and an integer relative length.
/// </summary>
public class LyricWord
{
	public string lyric;
	public float length;
	public float start;
	public int relativeLength;

	public LyricWord(string word) { lyric = word; }

	public LyricWord(string word, float s, float len)
	{
		lyric = word;
		start = s;
		length = len;
	}
}
