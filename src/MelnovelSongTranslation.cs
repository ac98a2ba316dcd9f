/*
 * Builds chord and pitch translators that move songs onto the chord set the lessons teach. The
 * public path shifts each base note around the circle of fifths by the song's own transpose count.
 * MelnovelTranslator then maps each chord through that table, simplifies it if the lessons don't
 * know it, and substitutes one allowed up to the song's stage. AutoTranslatorForSong instead tries
 * all twelve shifts and keeps the one whose chords score best.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MelnovelSongTranslation : SongTranslation {

	static HashSet<string> MelnovelChords = new HashSet<string> {
		"A", "D", "E", "Am", "Dm", "Em", "G", "C", "F"
	};

	const int NOT_TRANSLATABLE = 1000;

	/// <summary>
	/// Cost per chord in the scoring below, where lower is better. Chords valued NOT_TRANSLATABLE
	/// are not in MelnovelChords, so a shifted song containing them is rejected before scoring.
	/// </summary>
	static Dictionary<string, float> MelnovelPenalty = new Dictionary<string, float> {
		{"A",   0f},
		{"B",   NOT_TRANSLATABLE},
		{"C",   2f},
		{"D",   0f},
		{"E",   1f},
		{"F",   4f},
		{"G",   2f},

		{"Am",  3f},
		{"Bm",  NOT_TRANSLATABLE},
		{"Cm",  NOT_TRANSLATABLE},
		{"Dm",  3f},
		{"Em",  3f},
		{"Fm",  NOT_TRANSLATABLE},
		{"Gm",  NOT_TRANSLATABLE},
	};

	public override SongTranslation.Translator TranslatorForSong (Song song) {
		return this.FixedTranslatorForSong (song);
	}

	private SongTranslation.Translator FixedTranslatorForSong (Song song) {
		var chordTranslate = new Dictionary<string, string> ();
		foreach (var chord in ChordService.BaseNotes) {
			chordTranslate[chord] = MelnovelSongTranslation.Transform (chord, song.transpose);
		}
		return new MelnovelTranslator (
			song.transpose,
			MelnovelLessonManager.StageForSong (song),
			chordTranslate
		);
	}

	private SongTranslation.Translator AutoTranslatorForSong (Song song) {
		var chords = new List<string> ();
		foreach (var chordName in song.chordNames) {
			chords.Add (ChordService.SimplifiedChord (chordName));
		}

		var maxTranspose = 0;
		var maxScore = MelnovelScore (chords);
		var maxChords = (List<string>) null;
		var translateCount = 0;

		// Each pass shifts every chord one more fifth in place, so after pass t the list is t+1
		// fifths from the original, and the twelfth pass returns to it.
		for (int transpose = 0; transpose < 12; transpose++) {
			for (int i = 0; i < chords.Count; i++) {
				chords[i] = MelnovelSongTranslation.Transform (chords[i]);
			}
			if (IsMelnovelChords(chords)) {
				var newScore = MelnovelScore(chords);
				// Only strict improvements count. For example, scores of -6 unshifted and -2 at
				// pass 2 give maxTranspose 3; if nothing improves, the method returns null.
				if (newScore > maxScore) {
					maxScore = newScore;
					maxTranspose = transpose+1;
					maxChords = new List<string> (chords);
					translateCount++;
				}
			}
		}

		if (maxChords != null) {

			var chordTranslate = new Dictionary<string, string> ();
			foreach (var chord in ChordService.BaseNotes) {
				chordTranslate[chord] = MelnovelSongTranslation.Transform (chord, maxTranspose);
			}

			return new MelnovelTranslator (
				maxTranspose,
				MelnovelLessonManager.StageForSong (song),
				chordTranslate
			);
		} else {
			return null;
		}
	}

	class MelnovelTranslator : Translator {
		private int transpose;
		private int stage;
		Dictionary<string, string> chordTranslate = new Dictionary<string, string>();

		public MelnovelTranslator (int fifths, int stage, Dictionary<string, string> chordTranslate) {
			// A fifth is seven semitones: 2 fifths give 14 % 12 = 2 semitones, which
			// TranslatePitch adds.
			this.transpose = (7 * fifths) % 12;
			this.stage = stage;
			this.chordTranslate = chordTranslate;
		}

		public override int TranslatePitch (int pitch) {
			return this.transpose + pitch;
		}

		/// <summary>
		/// Translates the root through the table and keeps the chord type, then simplifies the
		/// result if it isn't a known lesson chord. It returns the chord standardized if it is
		/// allowed at this stage, and otherwise substitutes one.
		/// </summary>
		public override string TranslateChord (string chord) {
			var rootTranslated = this.chordTranslate[ChordService.BaseNoteForChord (chord)] + ChordService.TypeForChord (chord);
			if (!MelnovelLessonManager.GetAllMelnovelChords().Contains (ChordService.StandardizedChord (rootTranslated))) {
				rootTranslated = ChordService.SimplifiedChord (rootTranslated);
			}

			var allowedChords = MelnovelLessonManager.GetAllChordsUpToStage (this.stage);
			if (allowedChords.Contains (ChordService.StandardizedChord (rootTranslated))) {
				return ChordService.StandardizedChord (rootTranslated);
			} else {
				return Substitute(rootTranslated, allowedChords);
			}
		}
	}

	/// <summary>
	/// Returns the first candidate whose simplified form matches the chord's, or the chord
	/// unchanged when none matches.
	/// </summary>
	static string Substitute (string chord, IEnumerable<string> candidates) {
		foreach (var candidate in candidates) {
			if (ChordService.SimplifiedChord (chord) == ChordService.SimplifiedChord (candidate)) {
				return candidate;
			}
		}

		return chord;
	}

	static Dictionary<string, string> CircleOfFifthsTransform = new Dictionary<string, string> {
		{"F", "C"},
		{"C", "G"},
		{"G", "D"},
		{"D", "A"},
		{"A", "E"},
		{"E", "B"},
		{"B", "F#"},
		{"F#", "C#"},
		{"C#", "G#"},
		{"G#", "D#"},
		{"D#", "A#"},
		{"A#", "F"}
	};

	/// <summary>
	/// Walks the map the given number of times, so ("C", 2) goes C to G to D. A note absent from
	/// the map, such as a flat spelling, throws KeyNotFoundException.
	/// </summary>
	static string Transform (string note, int fifths) {
		for (int i = 0; i < fifths; i++) {
			note = MelnovelSongTranslation.CircleOfFifthsTransform[note];
		}
		return note;
	}

	/// <summary>
	/// Shifts only the root by one fifth and reattaches the remainder given by TypeForChord.
	/// </summary>
	static string Transform (string chord) {
		return MelnovelSongTranslation.CircleOfFifthsTransform[ChordService.BaseNoteForChord (chord)] + ChordService.TypeForChord (chord);
	}

	static List<string> Translate (List<string> chords, Translator translator) {
		var translatedChords = new List<string> ();
		foreach (var chord in chords) {
			translatedChords.Add(translator.TranslateChord(chord));
		}
		return translatedChords;
	}

	static string ChordsToString (List<string> chords) {
		var str = string.Empty;
		foreach (var chord in chords) {
			str = str + chord + " ";
		}
		return str;
	}

	static bool IsMelnovelChords (List<string> chords) {
		foreach (var chord in chords) {
			if (!MelnovelChords.Contains (chord)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Sums negated penalties, so 0 is best: A, D, E scores -(0+0+1) = -1.
	/// </summary>
	static float MelnovelScore (List<string> chords) {
		var score = 0.0f;

		foreach (var chord in chords) {
			// numbers are from the circle of fifths of why transposition makes sense:
			// http://en.wikipedia.org/wiki/File:Circle_of_fifths;_chords.png
			score -= MelnovelPenalty[chord];
		}

		return score;
	}
}
