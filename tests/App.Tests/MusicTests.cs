using System.Collections.Generic;
using Xunit;

public class MusicTests
{
	[Fact]
	public void ChordNamesAreStandardizedAndSimplified()
	{
		Assert.Equal("A#m7", ChordService.StandardizedChord("Bbmin7"));
		Assert.Equal("A#m", ChordService.SimplifiedChord("Bbm7"));
		Assert.Equal("C", ChordService.SimplifiedChord("Cmaj7/G"));
		Assert.Equal("m7", ChordService.TypeForChord("Amin7"));
		Assert.True(ChordService.IsMinor("Am7"));
		Assert.False(ChordService.IsMinor("Amaj7"));
		Assert.True(ChordService.IsBasicChord("Bb"));
		Assert.False(ChordService.IsBasicChord("G7"));
	}

	[Fact]
	public void TransposingMovesAFifthAndKeepsTheType()
	{
		Assert.Equal("Em7", ChordService.TransposeUp("Am7"));
		Assert.Equal("A#/D", ChordService.TransposeDown("F/A"));
		Assert.Null(ChordService.TransposeUp("_"));
	}

	[Fact]
	public void FingeringsFollowTheLevel()
	{
		// Open A minor, strings from the highest: e0 B1 G2 D2 A0 E muted.
		var frets = new List<int>();
		for (int i = 0; i < ChordService.StringCount; i++) frets.Add(ChordService.FretIndex("Am7", i, ChordLevel.Hard));
		Assert.Equal(new[] { 0, 1, 2, 2, 0, -1 }, frets);
		Assert.Equal(-1, ChordService.FretIndex("Am", 4, ChordLevel.Easy));
		Assert.Equal(1, ChordService.FretIndex("Am7", 1, ChordLevel.Advanced) - 0);
	}

	[Fact]
	public void MissingChordsAreMovedShapesWithTheRightPitches()
	{
		foreach (var chord in ChordService.BasicChords) {
			var root = ChordService.BaseNoteForChord(chord);
			var wanted = new HashSet<string> { root };
			foreach (int p in ChordService.PitchesForChordForRange(chord, 1, 3)) wanted.Add(ChordService.NoteNameForPitch(p));
			for (int i = 0; i < ChordService.StringCount; i++) {
				int fret = ChordService.FretIndex(chord, i, ChordLevel.Hard);
				if (fret >= 0) Assert.Contains(ChordService.NoteNameForPitch(ChordService.PitchForFretOnString(i, fret)), wanted);
				Assert.InRange(ChordService.FingerIndex(chord, i, ChordLevel.Hard), 0, 4);
			}
		}
		Assert.Equal(new List<int> { 62, 65, 69 }, ChordService.PitchesForChordForRange("Dm", 1, 3));
	}
}
