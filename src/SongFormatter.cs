/*
 * Turns drum grids, metronome patterns, melodies, bass lines, chords, strum lists and
 * fingerpicking data into TimeEventContainer objects of timed notes. Each public converter builds
 * a new container and walks its input in order. It either tracks a running position or reads each
 * item's own start, and pushes TimeEventNote values made by createNote. Chords go through the
 * private PushStrum extension, which spreads one note per fretted string over a short strum, with
 * volume falling off by string and by stroke order. Several converters add UnityEngine.Random
 * jitter, so repeated calls on the same input give slightly different timing and volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Converts song data into TimeEventContainers of timed notes.
/// </summary>
public static class SongFormatter
{
    /// <summary>
    /// Note codes for the drum and metronome sounds, numbered 0 to 13; Kick1 relies on the int
    /// default of 0. They are public and mutable, so changing one alters every note pushed by later
    /// calls.
    /// </summary>
    public static int Kick1;
    public static int Kick2 = 1;
    public static int Kick3 = 2;

    public static int Snare1 = 3;
    public static int Snare2 = 4;
    public static int Snare3 = 5;

    public static int Cymbal1 = 6;
    public static int Cymbal2 = 7;
    public static int Cymbal3 = 8;

    public static int Clap1 = 9;
    public static int Clap2 = 10;
    public static int Clap3 = 11;

    public static int Metronome1 = 12;
    public static int Metronome2 = 13;

    /// <summary>
    /// StringDamping sets how much quieter lower-index strings are in PushStrum; StrokeDamping sets
    /// how much each later string in a stroke fades.
    /// </summary>
    private const float StringDamping = 0.15f;
    private const float StrokeDamping = 0.6f;

    /// <summary>
    /// Each cell of each inner list is a position string; the maps passed along are keyed by the
    /// strings "0" to "3".
    /// </summary>
    static void addKicksToTimeEventContainer (TimeEventContainer tec, List<List<string>> rows)
    {
        addToTimeEventContainer(
            tec,
            rows,
            new Dictionary<string, int>
            {
                { "0", Kick1 },
                { "1", Kick1 },
                { "2", Kick2 },
                { "3", Kick3 }
            },
            new Dictionary<string, float>
            {
                { "0", 0f },
                { "1", 1f },
                { "2", 1f },
                { "3", 1f }
            }
        );
    }

    /// <summary>
    /// Same path as the kicks, with the snare note codes.
    /// </summary>
    static void addSnaresToTimeEventContainer(TimeEventContainer tec, List<List<string>> rows)
    {
        addToTimeEventContainer(
            tec,
            rows,
            new Dictionary<string, int>
            {
                { "0", Snare1 },
                { "1", Snare1 },
                { "2", Snare2 },
                { "3", Snare3 }
            },
            new Dictionary<string, float>
            {
                { "0", 0f },
                { "1", 1f },
                { "2", 1f },
                { "3", 1f }
            }
        );
    }

    /// <summary>
    /// Same path as the kicks, with the cymbal note codes.
    /// </summary>
    static void addCymbalsToTimeEventContainer(TimeEventContainer tec, List<List<string>> rows)
    {
        addToTimeEventContainer(
            tec,
            rows,
            new Dictionary<string, int>
            {
                { "0", Cymbal1 },
                { "1", Cymbal1 },
                { "2", Cymbal2 },
                { "3", Cymbal3 }
            },
            new Dictionary<string, float>
            {
                { "0", 0f },
                { "1", 1f },
                { "2", 1f },
                { "3", 1f }
            }
        );
    }

    /// <summary>
    /// Same path as the kicks, with the clap note codes.
    /// </summary>
    static void addClapsToTimeEventContainer(TimeEventContainer tec, List<List<string>> rows)
    {
        addToTimeEventContainer(
            tec,
            rows,
            new Dictionary<string, int>
            {
                { "0", Clap1 },
                { "1", Clap1 },
                { "2", Clap2 },
                { "3", Clap3 }
            },
            new Dictionary<string, float>
            {
                { "0", 0f },
                { "1", 1f },
                { "2", 1f },
                { "3", 1f }
            }
        );
    }

    /// <summary>
    /// Shared drum helper that fills the given container in place, walking the grid in list order.
    /// </summary>
    private static void addToTimeEventContainer(TimeEventContainer tec, List<List<string>> rows, Dictionary<string, int> stringToNote, Dictionary<string, float> stringToVelocity)
    {
        foreach (var column in rows)
        {
            foreach (var baton in column)
            {
                // float.Parse uses the current culture and throws on text that is not a number, so
                // every cell must hold a numeric position.
                var primaryBaton = float.Parse(baton);
                // Every note takes the code and velocity stored under key "1" and lasts 0.0078125
                // (1/128) of a unit; cell "2.5" gives a note from 2.5 to 2.5078125.
                tec.Push(createNote(stringToNote["1"], stringToVelocity["1"], primaryBaton, primaryBaton + 0.0078125f, 0));
            }
        }
    }
    public static TimeEventContainer metronomeToTimeEventContainer(List<List<string>> l)
    {
        var tec = new TimeEventContainer();
        float startPos = 0;
        foreach (var column in l)
        {
            // Each inner list fills one unit of time split evenly: four entries get 0.25 each,
            // starting at 0, 0.25, 0.5 and 0.75. An empty list divides to float infinity but never
            // enters the loop, so it adds no time.
            float duration = 1f / column.Count;
            foreach (var doot in column)
            {
                // 1 is normal, 2 is high metronome
                if (doot == "1")
                {
                    tec.Push(createNote(Metronome1, 1f, startPos, startPos + duration, 0));
                }
                else if (doot == "2")
                {
                    tec.Push(createNote(Metronome2, 1f, startPos, startPos + duration, 0));
                }
                // Any value other than "1" or "2" is silent but still takes its slot.
                startPos += duration;
            }
        }
        return tec;
    }

    public static TimeEventContainer melodyToTimeEventContainer(List<List<MelodyNote>> l, int transpose = 0)
    {
        var tec = new TimeEventContainer();
        float startPos = 0;
        foreach (var column in l)
        {
            foreach (var note in column)
            {
                // Null entries are skipped without advancing time.
                if (note != null)
                {
                    var pitch = note.pitch + transpose;
                    float velocity = note.volume;
                    // A transposed pitch of zero or below is a rest: nothing is pushed, but its
                    // length still advances the position.
                    if (pitch > 0)
                    {
                        // Played pitches are raised by 12; pitch 5 with transpose 2 plays 19.
                        pitch = pitch + 12;
                        // The humanize value of 0.0078125 lets createNote delay the note by a
                        // random amount up to that size.
                        tec.Push(createNote(pitch, velocity, startPos, startPos + note.length, 0.0078125f));
                    }
                    startPos += note.length;
                }
            }
        }
        return tec;
    }


    public static TimeEventContainer bassMelodyToTimeEventContainer(List<List<MelodyNote>> l, int transpose = 0)
    {
        var tec = new TimeEventContainer();
        foreach (var column in l)
        {
            foreach (var note in column)
            {
                if (note != null)
                {
                    // Notes sit at their own start, not at a running position, so gaps and
                    // overlaps in the input carry through. The transposed pitch goes through
                    // ChordService.NoteNameForPitch and then BaseNotePitchForChord, and that
                    // result is the note pushed.
                    var actualPitch = ChordService.BaseNotePitchForChord(ChordService.NoteNameForPitch(note.pitch + transpose));
                    tec.Push(createNote(actualPitch, note.volume, note.start, note.start + note.length, 0));
                }
            }
        }
        return tec;
    }

    public static TimeEventContainer chordsToTimeEventContainer(List<SongRow> rows, int transpose = 0)
    {
        var tec = new TimeEventContainer();
        foreach (var row in rows)
        {
            foreach (var chord in row.chords)
            {
                if (chord != null)
                {
                    // Fresh jitter for each chord: the strum spans 0.0625 times 0.8 to 1.2 (0.05
                    // to 0.075), and stroke fading is StrokeDamping times 0.5 to 1 (0.3 to 0.6).
                    float strumStagger = UnityEngine.Random.Range(.8f, 1.2f);
                    float humanize = UnityEngine.Random.Range(.5f, 1f);

                    tec.PushStrum(
                        chord,
                        chord.start,
                        strumStagger * 0.0625f,
                        StringDamping,
                        humanize * StrokeDamping,
                        transpose
                    );
                }
            }
        }
        return tec;
    }

    public static TimeEventContainer strumsToTimeEventContainer(Song song, int transpose = 0)
    {
        var tec = new TimeEventContainer();

        float songPosition = 0f;
        // The loop runs over strums, not song rows; songRows is only read at indices it has.
        int rowNum = song.strums.Count;
        for (int i = 0; i < rowNum; i++)
        {
            var strum = song.strums[i];
            // When row i exists and has chords, the position jumps to the start of its first
            // chord; otherwise it carries on from where the previous strum ended.
            if (i < song.songRows.Count)
            {
                var chordsInRow = song.songRows[i].chords;
                if (chordsInRow.Count > 0)
                {
                    songPosition = chordsInRow[0].start;
                }
            }
            foreach (var chord in strum)
            {
                if (chord != null)
                {
                    // A strum list with exactly one entry, null entries counted, plays about twice
                    // as slowly (1.9 to 2.1 times 0.03125) with softer string and stroke factors;
                    // longer lists use a factor of 0.8 to 1.2.
                    bool isSingleChord = strum.Count == 1;
                    float strumStagger = isSingleChord ? UnityEngine.Random.Range(1.9f, 2.1f) : UnityEngine.Random.Range(.8f, 1.2f);
                    float humanize = isSingleChord ? UnityEngine.Random.Range(.5f, .75f) : UnityEngine.Random.Range(.75f, 1f);
                    float strokeHumanize = isSingleChord ? UnityEngine.Random.Range(.5f, .75f) : UnityEngine.Random.Range(.8f, 1.2f);

                    tec.PushStrum(
                        chord,
                        songPosition,
                        strumStagger * 0.03125f,
                        humanize * StringDamping,
                        strokeHumanize * StrokeDamping,
                        transpose
                    );
                    // Each non-null chord advances the position by its length, so chords in one
                    // strum follow each other.
                    songPosition += chord.length;
                }
            }
        }
        return tec;
    }

    public static TimeEventContainer strumsToTimeEventContainer(List<Chord> chords, int loopCount, int transpose = 0)
    {
        var tec = new TimeEventContainer();

        float songPosition = 0f;
        // The chord list plays loopCount times back to back; zero or a negative count gives an
        // empty container. Position carries across loops, so two chords of length 1 with loopCount
        // 2 start at 0, 1, 2 and 3.
        for (int i = 0; i < loopCount; i++)
        {
            foreach (var chord in chords)
            {
                float strumStagger = UnityEngine.Random.Range(.8f, 1.2f);
                float humanize = UnityEngine.Random.Range(.8f, 1.2f);

                tec.PushStrum(
                    chord,
                    songPosition,
                    strumStagger * 0.03125f,
                    StringDamping,
                    humanize * StrokeDamping,
                    transpose
                );
                songPosition += chord.length;
            }
        }
        return tec;
    }

    public static TimeEventContainer fingerpickingToTimeEventContainer(IEnumerable<FingerPickingNote> notes, int loopCount, int transpose = 0)
    {
        var tec = new TimeEventContainer();
        float songPosition = 0f;
        for (int i = 0; i < loopCount; i++)
        {
            // notes is enumerated once per loop, so a deferred sequence is evaluated again each
            // time.
            foreach (var note in notes)
            {
                var code = ChordService.CodeForFretOnString(note.stringIndex, note.fretIndex + transpose);
                // Each note rings for four times its duration while the position moves by one
                // duration, so notes overlap: duration 0.25 at position 0 sounds until 1, and the
                // next note starts at 0.25.
                tec.Push(createNote(code, 1f, songPosition, songPosition + 4 * note.duration, 0));
                songPosition += note.duration;
            }
        }
        return tec;
    }
    public static TimeEventContainer fingerpickingToTimeEventContainer(List<float[]> noteData, float reference, int transpose = 0)
    {
        TimeEventContainer tec = new TimeEventContainer();
        var songPosition = 0f;
        for (int i = 0; i < noteData.Count; i++)
        {
            var note = 0;
            // Each entry is read as string index, fret and raw duration; the duration is divided
            // by reference, so raw 1 with reference 4 gives 0.25, ringing until 1.0.
            var duration = noteData[i][2] / reference;
            // The int casts truncate, so 2.9 becomes string 2.
            note = ChordService.CodeForFretOnString((int)noteData[i][0], (int)noteData[i][1] + transpose);

            var capturedPosition = songPosition;
            tec.Push(createNote(note, 1.0f, capturedPosition, capturedPosition + 4 * duration, 0.0f));
            songPosition += duration;
        }
        return tec;
    }

    private static void PushStrum(this TimeEventContainer tec, Chord chord, float absoluteTime, float strumDuration, float stringDamping = 0, float strokeDamping = 0, int transpose = 0)
    {
        List<int> stringIndices = new List<int>();
        List<int> fretIndices = new List<int>();
        for (int stringIndex = 0; stringIndex < ChordService.StringCount; stringIndex++)
        {
            // A fret index of -1 leaves the string out; the two lists are filled together and stay
            // aligned.
            var fretIndex = ChordService.FretIndex(chord.id, stringIndex, ChordService.chordLevel);
            if (fretIndex != -1)
            {
                stringIndices.Add(stringIndex);
                fretIndices.Add(fretIndex);
            }
        }
        // Lists are built from string 0 upward; a Down strum reverses both together, so the stroke
        // starts from the highest index.
        if (chord.strum == Chord.StrumDirection.Down)
        {
            stringIndices.Reverse();
            fretIndices.Reverse();
        }
        for (int i = 0; i < stringIndices.Count; i++)
        {
            var stringIndex = stringIndices[i];
            var fretIndex = fretIndices[i] + transpose;
            var code = ChordService.CodeForFretOnString(stringIndex, fretIndex);
            // The i-th string played is offset by i/StringCount of strumDuration; with six strings
            // and strumDuration 0.03, the string played at i = 3 starts 0.015 after absoluteTime.
            float strokeStagger = i * strumDuration / ChordService.StringCount;
            // Volume depends on which string it is: the highest index gets 1 and lower ones lose
            // up to stringDamping. With six strings and damping 0.15, string 0 gets 1 - 0.15 * 5/6
            // = 0.875.
            float volume = 1f - (stringDamping * (1f - (float)(stringIndex + 1) / ChordService.StringCount));
            // Pass fades by play order: the first string gets 1, and with six strings and
            // strokeDamping 0.6 the last gets 1 - 0.6 * 5/6 = 0.5.
            float pass = 1f - (strokeDamping * i / stringIndices.Count);
            var start = absoluteTime + strokeStagger;
            // Each note lasts the full chord length from its own staggered start, so later strings
            // end later.
            var end = start + chord.length;
            // The three factors multiply without clamping, so a chord.volume above 1 gives
            // velocities above 1.
            var score = createNote(code, volume * pass * chord.volume, start, end, 0);
            tec.Push(score);
        }
    }

    /// <summary>
    /// Kicks, snares and cymbals go into one shared container in that order; claps have their own
    /// method.
    /// </summary>
    public static TimeEventContainer drumsToTimeEventContainer(List<List<string>> kicks, List<List<string>> snares, List<List<string>> cymbals)
    {
        var tec = new TimeEventContainer();
        addKicksToTimeEventContainer(tec, kicks);
        addSnaresToTimeEventContainer(tec, snares);
        addCymbalsToTimeEventContainer(tec, cymbals);
        return tec;
    }
    /// <summary>
    /// Each single-instrument converter wraps the shared helper in a new container.
    /// </summary>
    public static TimeEventContainer kicksToTimeEventContainer (List<List<string>> rows)
    {
        TimeEventContainer tec = new TimeEventContainer();
        addKicksToTimeEventContainer(tec, rows);
        return tec;
    }
    public static TimeEventContainer snaresToTimeEventContainer (List<List<string>> rows)
    {
        TimeEventContainer tec = new TimeEventContainer();
        addSnaresToTimeEventContainer(tec, rows);
        return tec;
    }
    public static TimeEventContainer cymbalsToTimeEventContainer (List<List<string>> rows)
    {
        TimeEventContainer tec = new TimeEventContainer();
        addCymbalsToTimeEventContainer(tec, rows);
        return tec;
    }
    public static TimeEventContainer clapsToTimeEventContainer (List<List<string>> rows)
    {
        TimeEventContainer tec = new TimeEventContainer();
        addClapsToTimeEventContainer(tec, rows);
        return tec;
    }
    public static TimeEventNote createNote(int note, float velocity, float startPosition, float endPosition, float humanize)
    {
        // Equal positions are allowed and give a zero-length note; an end before the start throws.
        if (startPosition > endPosition) throw new Exception("Invalid end position " + endPosition + " for start position " + startPosition);
        return new TimeEventNote
        {
            barPosition = startPosition + (humanize != 0 ? UnityEngine.Random.Range(0, 1f) * humanize : 0),
            barDuration = endPosition - startPosition,
            note = note,
            velocity = velocity,
        };
    }

}
