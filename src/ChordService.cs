using System;
using System.Collections.Generic;

/// <summary>
/// Chord-name theory and the instrument's fingering tables. A chord name is a root (A-G with '#'
/// or 'b') and a type ("", "m", "7", "maj7", "sus4", ..., optionally "/bass"). Strings are indexed
/// from the highest (0) to the lowest; pitches are MIDI note numbers.
/// </summary>
public static class ChordService
{
	public struct Range
	{
		public int Min;
		public int Max;

		public Range(int min, int max)
		{
			Min = min;
			Max = max;
		}
	}

	private class Fingering
	{
		public int[] frets;
		public int[] fingers;
	}

	// The definition: a "tuning" line (open-string pitches, lowest string first) and a line per
	// chord shape "<name> <frets> <fingers>", lowest string first, 'x' for a muted string.
	private const string DefaultChordDefinition = @"
tuning 40 45 50 55 59 64
A x02220 x01230
Am x02210 x02310
A7 x02020 x01030
Am7 x02010 x02010
Amaj7 x02120 x02130
Asus2 x02200 x01200
Asus4 x02230 x01230
A5 x022xx x012xx
A6 x02222 x01111
Am6 x02212 x02314
B7 x21202 x21304
C x32010 x32010
C7 x32310 x32410
Cmaj7 x32000 x32000
Cadd9 x32030 x21030
Caug x32110 x43120
Bdim x2343x x1243x
D xx0232 xx0132
Dm xx0231 xx0231
D7 xx0212 xx0213
Dm7 xx0211 xx0211
Dmaj7 xx0222 xx0111
Dsus2 xx0230 xx0130
Dsus4 xx0233 xx0134
D5 xx023x xx013x
E 022100 023100
Em 022000 023000
E7 020100 020100
Em7 020000 020000
Emaj7 021100 031200
Esus4 022200 012300
E5 022xxx 012xxx
E6 022120 023140
F 133211 134211
Fmaj7 xx3210 xx3210
G 320003 210003
G7 320001 320001
Gmaj7 320002 210003
";

	public static readonly string[] BaseNotes = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };

	public static readonly string[] BasicChords = {
		"C", "Cm", "C#", "C#m", "D", "Dm", "D#", "D#m", "E", "Em", "F", "Fm",
		"F#", "F#m", "G", "Gm", "G#", "G#m", "A", "Am", "A#", "A#m", "B", "Bm"
	};

	public static Dictionary<ChordLevel, string> chordLevelToSuffix = new Dictionary<ChordLevel, string> {
		{ ChordLevel.Easy, "_easy" },
		{ ChordLevel.Medium, "_medium" },
		{ ChordLevel.Hard, "_hard" },
		{ ChordLevel.Advanced, "_advanced" }
	};

	public static ChordLevel chordLevel = ChordLevel.Hard;

	public static event Action onChordDefinitionChanged;

	private static readonly Dictionary<string, int> NoteToIndex = new Dictionary<string, int> {
		{ "C", 0 }, { "B#", 0 }, { "C#", 1 }, { "Db", 1 }, { "D", 2 }, { "D#", 3 }, { "Eb", 3 }, { "E", 4 }, { "Fb", 4 },
		{ "F", 5 }, { "E#", 5 }, { "F#", 6 }, { "Gb", 6 }, { "G", 7 }, { "G#", 8 }, { "Ab", 8 }, { "A", 9 },
		{ "A#", 10 }, { "Bb", 10 }, { "B", 11 }, { "Cb", 11 }
	};

	private static readonly Dictionary<string, string> TypeAliases = new Dictionary<string, string> {
		{ "M", "" }, { "maj", "" }, { "major", "" }, { "min", "m" }, { "mi", "m" }, { "-", "m" }, { "minor", "m" },
		{ "M7", "maj7" }, { "Maj7", "maj7" }, { "ma7", "maj7" }, { "min7", "m7" }, { "mi7", "m7" }, { "-7", "m7" },
		{ "dom7", "7" }, { "sus", "sus4" }, { "+", "aug" }, { "°", "dim" }, { "o", "dim" }
	};

	private static readonly Dictionary<string, int[]> TypeToIntervals = new Dictionary<string, int[]> {
		{ "", new[] { 0, 4, 7 } }, { "m", new[] { 0, 3, 7 } }, { "7", new[] { 0, 4, 7, 10 } },
		{ "m7", new[] { 0, 3, 7, 10 } }, { "maj7", new[] { 0, 4, 7, 11 } }, { "5", new[] { 0, 7 } },
		{ "sus2", new[] { 0, 2, 7 } }, { "sus4", new[] { 0, 5, 7 } }, { "dim", new[] { 0, 3, 6 } },
		{ "aug", new[] { 0, 4, 8 } }, { "6", new[] { 0, 4, 7, 9 } }, { "m6", new[] { 0, 3, 7, 9 } },
		{ "add9", new[] { 0, 4, 7, 14 } }
	};

	private static readonly Range[] NoteRanges = { new Range(48, 60), new Range(60, 72) };

	private static int[] tuning;
	private static Dictionary<string, Fingering> chordToFingering;
	private static Dictionary<string, Fingering> movedShapes;

	static ChordService()
	{
		ChordDefinition = null;
	}

	/// <summary>
	/// Replaces the tuning and chord shapes with the given definition text; null restores the
	/// default guitar definition.
	/// </summary>
	public static string ChordDefinition
	{
		set
		{
			var shapes = new Dictionary<string, Fingering>();
			foreach (var line in (value ?? DefaultChordDefinition).Split('\n'))
			{
				var fields = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length > 1 && fields[0] == "tuning")
				{
					tuning = new int[fields.Length - 1];
					for (int i = 1; i < fields.Length; i++)
					{
						tuning[fields.Length - 1 - i] = int.Parse(fields[i]);
					}
				}
				else if (fields.Length == 3)
				{
					shapes[StandardizedChord(fields[0])] = new Fingering { frets = ParseShape(fields[1], -1), fingers = ParseShape(fields[2], 0) };
				}
			}
			chordToFingering = shapes;
			movedShapes = new Dictionary<string, Fingering>();
			if (onChordDefinitionChanged != null)
			{
				onChordDefinitionChanged();
			}
		}
	}

	private static int[] ParseShape(string shape, int muted)
	{
		var values = new int[shape.Length];
		for (int i = 0; i < shape.Length; i++)
		{
			char c = shape[shape.Length - 1 - i];
			values[i] = c == 'x' ? muted : char.IsDigit(c) ? c - '0' : c - 'a' + 10;
		}
		return values;
	}

	public static int StringCount
	{
		get { return tuning.Length; }
	}

	public static int NoteRangeCount
	{
		get { return NoteRanges.Length; }
	}

	public static Range NoteRangeForIndex(int index)
	{
		return NoteRanges[index];
	}

	#region Names

	/// <summary>Splits a chord into root (as written) and type; false if it has no root.</summary>
	private static bool Split(string chord, out string root, out string type)
	{
		root = type = null;
		if (string.IsNullOrEmpty(chord))
		{
			return false;
		}
		int length = chord.Length > 1 && (chord[1] == '#' || chord[1] == 'b') ? 2 : 1;
		if (!NoteToIndex.ContainsKey(chord.Substring(0, length)))
		{
			return false;
		}
		root = chord.Substring(0, length);
		type = chord.Substring(length);
		return true;
	}

	private static int RootIndex(string chord)
	{
		string root, type;
		return Split(chord, out root, out type) ? NoteToIndex[root] : -1;
	}

	/// <summary>The root as one of BaseNotes (sharp names), e.g. "Bbm7" gives "A#"; null if none.</summary>
	public static string BaseNoteForChord(string chord)
	{
		int index = RootIndex(chord);
		return index < 0 ? null : BaseNotes[index];
	}

	/// <summary>The standardized type, e.g. "Amin7" gives "m7" and "G/B" gives "/B".</summary>
	public static string TypeForChord(string chord)
	{
		string root, type;
		if (!Split(chord, out root, out type))
		{
			return string.Empty;
		}
		int slash = type.IndexOf('/');
		string bass = slash < 0 ? string.Empty : "/" + (BaseNoteForChord(type.Substring(slash + 1)) ?? type.Substring(slash + 1));
		type = slash < 0 ? type : type.Substring(0, slash);
		string alias;
		return (TypeAliases.TryGetValue(type, out alias) ? alias : type) + bass;
	}

	/// <summary>Sharp root and standard type, e.g. "Bbmin" gives "A#m"; other names are kept.</summary>
	public static string StandardizedChord(string chord)
	{
		string baseNote = BaseNoteForChord(chord);
		return baseNote == null ? chord : baseNote + TypeForChord(chord);
	}

	public static bool IsMinor(string chord)
	{
		string type = TypeForChord(chord);
		return type.StartsWith("m") && !type.StartsWith("maj");
	}

	/// <summary>The major or minor triad of a chord's root, e.g. "Am7" gives "Am" and "Cmaj7/G" "C".</summary>
	public static string SimplifiedChord(string chord)
	{
		string baseNote = BaseNoteForChord(chord);
		if (baseNote == null)
		{
			return chord;
		}
		return baseNote + (IsMinor(chord) || TypeForChord(chord).StartsWith("dim") ? "m" : string.Empty);
	}

	public static bool IsBasicChord(string chord)
	{
		return Array.IndexOf(BasicChords, StandardizedChord(chord)) >= 0;
	}

	/// <summary>A chord name is valid when it has a fingering at the advanced level.</summary>
	public static bool IsValid(string chord)
	{
		return FingeringForChord(StandardizedChord(chord)) != null;
	}

	public static bool IsValidForCurrentChordLevel(string chord)
	{
		return FingeringForLevel(chord, chordLevel) != null;
	}

	/// <summary>The name shown for a chord at the current level: simplified below Advanced.</summary>
	public static string ChordForCurrentChordLevel(string chord)
	{
		return chordLevel == ChordLevel.Advanced ? StandardizedChord(chord) : SimplifiedChord(chord);
	}

	/// <summary>Moves the chord a fifth up (one step on the circle of fifths); null if it has no root.</summary>
	public static string TransposeUp(string chord)
	{
		return Transpose(chord, 7);
	}

	/// <summary>Moves the chord a fifth down; null if it has no root.</summary>
	public static string TransposeDown(string chord)
	{
		return Transpose(chord, 5);
	}

	private static string Transpose(string chord, int semitones)
	{
		int index = RootIndex(chord);
		if (index < 0)
		{
			return null;
		}
		string type = TypeForChord(chord);
		int slash = type.IndexOf('/');
		if (slash >= 0 && RootIndex(type.Substring(slash + 1)) >= 0)
		{
			type = type.Substring(0, slash + 1) + BaseNotes[(RootIndex(type.Substring(slash + 1)) + semitones) % 12];
		}
		return BaseNotes[(index + semitones) % 12] + type;
	}

	#endregion

	#region Pitches

	public static string NoteNameForPitch(int pitch)
	{
		return BaseNotes[(pitch % 12 + 12) % 12];
	}

	public static string NoteNameForString(int stringIndex)
	{
		return NoteNameForPitch(PitchForFretOnString(stringIndex, 0));
	}

	public static int PitchForFretOnString(int stringIndex, int fretIndex)
	{
		return tuning[stringIndex] + fretIndex;
	}

	/// <summary>The sound code of a pitch played on a string: each string has its own block of 128 codes.</summary>
	public static int CodeForPitchOnString(int stringIndex, int pitch)
	{
		return 128 * stringIndex + pitch;
	}

	public static int CodeForFretOnString(int stringIndex, int fretIndex)
	{
		return CodeForPitchOnString(stringIndex, PitchForFretOnString(stringIndex, fretIndex));
	}

	/// <summary>
	/// The bass note of the chord's root, from 64 up to 75: the bass sheet (BackingSoundSheet) keys its
	/// samples, E1 to D2, as 64 to 74.
	/// </summary>
	public static int BaseNotePitchForChord(string chord)
	{
		return 64 + (RootIndex(chord) + 8) % 12;
	}

	/// <summary>
	/// The first fingerCount tones of the chord (root, third, fifth, ...), the root on its lowest
	/// pitch in the range and tones above the range an octave lower.
	/// </summary>
	public static List<int> PitchesForChordForRange(string chord, int rangeIndex, int fingerCount)
	{
		var pitches = new List<int>();
		int index = RootIndex(chord);
		if (index < 0)
		{
			return pitches;
		}
		Range range = NoteRanges[rangeIndex];
		string type = TypeForChord(chord);
		int[] intervals;
		if (!TypeToIntervals.TryGetValue(type, out intervals))
		{
			intervals = TypeToIntervals[IsMinor(chord) ? "m" : string.Empty];
		}
		int root = range.Min + ((index - range.Min) % 12 + 12) % 12;
		for (int i = 0; i < intervals.Length && i < fingerCount; i++)
		{
			int pitch = root + intervals[i];
			while (pitch > range.Max)
			{
				pitch -= 12;
			}
			pitches.Add(pitch);
		}
		return pitches;
	}

	#endregion

	#region Fingerings

	/// <summary>The fret to hold on a string for the chord at a level; -1 for a muted string.</summary>
	public static int FretIndex(string chord, int stringIndex, ChordLevel level)
	{
		var fingering = FingeringForLevel(chord, level);
		return fingering == null ? -1 : fingering.frets[stringIndex];
	}

	/// <summary>The finger (1-4) for a string, 0 when the string is open or muted.</summary>
	public static int FingerIndex(string chord, int stringIndex, ChordLevel level)
	{
		var fingering = FingeringForLevel(chord, level);
		return fingering == null ? 0 : fingering.fingers[stringIndex];
	}

	/// <summary>
	/// Advanced plays the full chord (falling back to it without bass, then to its triad); Hard the
	/// triad; Medium and Easy the triad on the highest StringCount - 2 and - 3 strings only.
	/// </summary>
	private static Fingering FingeringForLevel(string chord, ChordLevel level)
	{
		Fingering fingering = null;
		if (level == ChordLevel.Advanced)
		{
			string name = StandardizedChord(chord);
			fingering = FingeringForChord(name) ?? (name.IndexOf('/') > 0 ? FingeringForChord(name.Substring(0, name.IndexOf('/'))) : null);
		}
		fingering = fingering ?? FingeringForChord(SimplifiedChord(chord));
		if (fingering == null || level >= ChordLevel.Hard)
		{
			return fingering;
		}
		int kept = StringCount - (level == ChordLevel.Medium ? 2 : 3);
		var reduced = new Fingering { frets = (int[])fingering.frets.Clone(), fingers = (int[])fingering.fingers.Clone() };
		for (int i = kept; i < StringCount; i++)
		{
			reduced.frets[i] = -1;
			reduced.fingers[i] = 0;
		}
		return reduced;
	}

	/// <summary>
	/// The defined shape of a standardized chord, or else the lowest shape of the same type moved
	/// up the neck, its open strings barred with the first finger.
	/// </summary>
	private static Fingering FingeringForChord(string chord)
	{
		Fingering fingering = null;
		if (chord == null || chordToFingering.TryGetValue(chord, out fingering) || movedShapes.TryGetValue(chord, out fingering))
		{
			return fingering;
		}
		int index = RootIndex(chord);
		string type = TypeForChord(chord);
		Fingering best = null;
		int bestShift = 12;
		foreach (var pair in chordToFingering)
		{
			int shift = (index - RootIndex(pair.Key) + 12) % 12;
			if (index < 0 || TypeForChord(pair.Key) != type || shift == 0 || shift >= bestShift)
			{
				continue;
			}
			bool barre = Array.IndexOf(pair.Value.frets, 0) >= 0;
			var moved = new Fingering { frets = new int[StringCount], fingers = new int[StringCount] };
			bool playable = true;
			for (int i = 0; i < StringCount; i++)
			{
				int fret = pair.Value.frets[i];
				moved.frets[i] = fret < 0 ? -1 : fret + shift;
				moved.fingers[i] = fret < 0 ? 0 : fret == 0 ? 1 : pair.Value.fingers[i] + (barre ? 1 : 0);
				playable &= moved.fingers[i] <= 4;
			}
			if (playable)
			{
				best = moved;
				bestShift = shift;
			}
		}
		movedShapes[chord] = best;
		return best;
	}

	#endregion
}
