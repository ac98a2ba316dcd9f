/*
 * Builds translators that transpose a song by its transpose value, counted in fifths. Chord roots
 * are walked round the circle of fifths through a lookup table. Pitches are shifted by seven
 * semitones per fifth, reduced modulo 12.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransposeSongTranslation : SongTranslation {
    /// <summary>
    /// Maps each root to the note a fifth above it; twelve steps lead back to the starting note.
    /// </summary>
    private static Dictionary<string, string> CircleOfFifthsTransform =
            new Dictionary<string, string> {
                { "F", "C" },
                { "C", "G" },
                { "G", "D" },
                { "D", "A" },
                { "A", "E" },
                { "E", "B" },
                { "B", "F#" },
                { "F#", "C#" },
                { "C#", "G#" },
                { "G#", "D#" },
                { "D#", "A#" },
                { "A#", "F" }
            };

    private class TransposeTranslator : Translator {
        private int transpose;
        private Dictionary<string, string> chordTranslate = new Dictionary<string, string>();

        public TransposeTranslator(int fifths, Dictionary<string, string> chordTranslate) {
            // Seven semitones per fifth, reduced mod 12. For example, 2 fifths give 14 % 12 = 2,
            // so pitch 60 becomes 62.
            transpose = (7 * fifths) % 12;
            this.chordTranslate = chordTranslate;
        }

        public override int TranslatePitch(int pitch) {
            return transpose + pitch;
        }

        /// <summary>
        /// Splits the chord into root and type, maps the root and keeps the type. For example, Am
        /// at one fifth gives Em.
        /// </summary>
        public override string TranslateChord(string chord) {
            return chordTranslate[ChordService.BaseNoteForChord(chord)]
                    + ChordService.TypeForChord(chord);
        }
    }

    public TransposeSongTranslation() {
    }

    public override Translator TranslatorForSong(Song song) {
        return FixedTranslatorForSong(song);
    }

    private Translator FixedTranslatorForSong(Song song) {

        Dictionary<string, string> transposedChords = new Dictionary<string, string>();
        string[] chords = ChordService.BaseNotes;
        foreach (string s in chords) {
            // Every root in BaseNotes must be a key of the circle table. Transform steps the note
            // once per fifth, so D at 2 gives E.
            transposedChords[s] = Transform(s, song.transpose);
        }

        return new TransposeTranslator(song.transpose, transposedChords);
    }

    /// <summary>
    /// A zero or negative count returns the note unchanged.
    /// </summary>
    private static string Transform(string note, int fifths) {
        for (int i = 0; i < fifths; i++) {
            note = CircleOfFifthsTransform[note];
        }
        return note;
    }

    /// <summary>
    /// Maps each chord through the translator and keeps the input order.
    /// </summary>
    private static List<string> Translate(List<string> chords, Translator translator) {
        List<string> newChords = new List<string>();
        foreach (string chord in chords) {
            newChords.Add(translator.TranslateChord(chord));
        }
        return newChords;
    }

    private static string ChordsToString(List<string> chords) {
        string allChords = string.Empty;
        foreach (string c in chords) {
            allChords += c + " ";
        }
        return allChords;
    }
}
