/*
 * Turns a MusicXML score into per-measure lists of melody notes, lyric words, chords, bass notes
 * and drum hits, then derives transposed up and down variants, display rows, a metronome and strum
 * strokes from them. Assign(xml) reads tempo, time signature, strum pattern and transpose offset
 * from the first measure of the "Voice" part, hands each part to its Assign method, then builds
 * the variants, one row per measure, and the percussion tracks. Setup() instead works from chords,
 * melody, claps, lyrics and lyricLineBreaks already set on the object: it builds one row per lyric
 * line and synthesises missing kicks, hi-hats and snares, plus a bass line made from kick steps
 * and row chords. UseTransposeType later points the public chords, melody and bass fields at one
 * cached variant and rebuilds rows and strums to match. The shared fields _percReso,
 * rowsPerLyricLine and limitedLyricsCreated link these steps, so their order inside Assign and
 * Setup matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MusicXml;
using MusicXml.Domain;
using Domain = MusicXml.Domain;
using Utility.Collections;

/// <summary>
/// Holds catalog metadata next to parsed music; each musical field is an outer list with one inner
/// list per measure or row, and positions are in measures, e.g. a chord at 3.5 sits halfway through
/// the fourth measure.
/// </summary>
public class Song {
  public Song() { }

  /// <summary>
  /// A pair of chord names with value equality, so it can serve as a dictionary key such as in
  /// chordChangeToStatistics.
  /// </summary>
  public class ChordChange : IEquatable<ChordChange> {
    public ChordChange(string source, string target) {
      Source = source;
      Target = target;
    }

    public string Source {
      get;
      set;
    }

    public string Target {
      get;
      set;
    }

    public override int GetHashCode() {
      // The hash comes from concatenating the two names, so ("A", "Bm") and ("AB", "m") hash
      // alike; Equals still compares each name separately, so they stay distinct keys.
      return (Source + Target).GetHashCode();
    }

    public override bool Equals(object obj) {
      // The as-cast turns any non-ChordChange argument into null, which the typed overload answers
      // with false.
      return Equals(obj as ChordChange);
    }

    public bool Equals(ChordChange rhs) {
      return rhs != null && rhs.Source == Source && rhs.Target == Target;
    }

    public override string ToString() {
      return String.Format("({0}, {1})", Source, Target);
    }
  }
  
  /// <summary>
  /// Plain value record kept per ChordChange; ToString only formats the four fields.
  /// </summary>
  public struct ChordChangeStatistics {
    public float fastWeight;
    public float slowWeight;
    public float maxWeight;
    public int count;

    public override string ToString() {
      return String.Format("[fastWeight: {0}, slowWeight: {1}, maxWeight: {2}, count: {3}, ]", fastWeight, slowWeight, maxWeight, count);
    }
  }

  /// <summary>
  /// Fifths follows the MusicXML key convention, with positive values counting sharps and negative
  /// values counting flats; mode picks which name table is used.
  /// </summary>
  public struct KeySignature {
    public readonly int fifths;
    public readonly Mode mode;

    private static readonly Dictionary<Mode, Dictionary<int, string>> SignatureToString = new Dictionary<Mode, Dictionary<int, string>> {
      { Mode.Major, new Dictionary<int, string> {
        { -7, "Cb" },
        { -6, "Gb" },
        { -5, "Db" },
        { -4, "Ab" },
        { -3, "Eb" },
        { -2, "Bb" },
        { -1, "F" },
        {  0, "C" },
        {  1, "G" },
        {  2, "D" },
        {  3, "A" },
        {  4, "E" },
        {  5, "B" },
        {  6, "F#" },
        {  7, "C#" },
      } },
      { Mode.Minor, new Dictionary<int, string> {
        { -7, "G#m" },
        { -6, "Ebm" },
        { -5, "Bbm" },
        { -4, "Fm" },
        { -3, "Cm" },
        { -2, "Gm" },
        { -1, "Dm" },
        {  0, "Am" },
        {  1, "Em" },
        {  2, "Bm" },
        {  3, "F#m" },
        {  4, "C#m" },
        {  5, "G#m" },
        {  6, "D#m" },
        {  7, "Bbm" },
      } },
    };

    public enum Mode {
      Major,
      Minor
    }

    public KeySignature(int fifths, Mode mode) {
      this.fifths = fifths;
      this.mode = mode;
    }

    override public string ToString() {
      // The lookup uses the dictionary indexer, so a fifths value outside -7..7 throws
      // KeyNotFoundException instead of returning a name.
      return SignatureToString[mode][fifths];
    }
  }

  public struct Automation {
    public float bar;
    public string value;
  }

  public string songIdInList; // Internal ID per song
  public string songId;
  public string xml = string.Empty;
  public string artist;
  public string title;
  public string originalCategory;    // originally provided by service
  public string appleId;
  public bool isFree;
  public bool isNew;
  public bool isColorChords;
  public bool isOwned;
  public bool isDLCSong;            // Song was generated from downloaded song
  public bool isCached;
  public bool isGift;               // Song is a gift
  public uint dlcPackageId;         // Contains the package Id if the song was downloaded from a DLC package or zero
  public string downloadUrl;
  public string similarUrl;
  public Genre genre;
  public DateTime timestamp;
  public DateTime published;
  public Dictionary<ChordChange, ChordChangeStatistics> chordChangeToStatistics;
  public uint startTime;

  /// <summary>
  /// ShouldPreview reads false whenever this delegate is unset, so leaving it null turns previews
  /// off without any further check.
  /// </summary>
  public Func<Song, bool> shouldPreviewDelegate { get; set; }

  public bool ShouldPreview {
    get {
      return shouldPreviewDelegate != null && shouldPreviewDelegate(this);
    }
  }

  public bool hasCommunityVideos = false;
  public int communityDataFetchNumber = 0;

  /// <summary>
  /// songLength reads beats and bpm from this tempo; Assign builds it from the first Voice measure
  /// and the measure count.
  /// </summary>
  public Tempo tempo;

  /// <summary>
  /// Measure count of the Voice part; Assign uses it to size the empty drum lists when the score
  /// has no Drums part.
  /// </summary>
  public int length = 0;
  public List<string> chordNames = new List<string>();
  public TimeSignature timeSignature;
  public KeySignature keySignature;
  public List<Automation> mixerPresets;

  public string combo;

  /// <summary>
  /// Public track references that UseTransposeType swaps between the normal, up and down lists, so
  /// callers always read the currently chosen key.
  /// </summary>
  public List<List<Chord>> chords;
  public List<List<string>> claps;
  public List<List<MelodyNote>> melody;

  public List<List<MelodyNote>> bass;

  /// <summary>
  /// Cached transposition variants; the up and down sets stay null when TransposeChordsUp or
  /// TransposeChordsDown rejects a chord.
  /// </summary>
  private List<List<MelodyNote>> normalMelody;
  private List<List<MelodyNote>> upMelody;
  private List<List<MelodyNote>> downMelody;

  private List<List<Chord>> normalChords;
  private List<List<Chord>> upChords;
  private List<List<Chord>> downChords;

  public List<List<MelodyNote>> normalBass;
  public List<List<MelodyNote>> upBass;
  public List<List<MelodyNote>> downBass;

  public List<List<Chord>> strums;

  /// <summary>
  /// Semitone offset of each natural step within an octave; MelodyNoteForNote adds 12 per octave
  /// and the alter value, e.g. F# in octave 4 gives 48 + 5 + 1 = 54.
  /// </summary>
  private static readonly Dictionary<string, int> stepToPitch = new Dictionary<string, int> { { "C", 0 }, { "D", 2 }, { "E", 4 }, { "F", 5 }, { "G", 7 }, { "A", 9 }, { "B", 11 } };

  public List<List<LyricWord>> lyrics;
  public List<float> lyricLineBreaks;

  /// <summary>
  /// Both bounds start at 54 and Assign only widens them, so the range always includes 54: a melody
  /// spanning 60..67 leaves minPitch at 54 and raises maxPitch to 67.
  /// </summary>
  public int maxPitch = 54;
  public int minPitch = 54;
  public ChordLevel chordLevel = ChordLevel.Hard;

  public List<List<string>> kicks;
  public List<List<string>> snares;
  public List<List<string>> hihats;
  public List<List<string>> metronome;

  public List<SongRow> songRows;

  public Strum strumPattern;
  public string originalStrumID; //  when strum is overridden retain original chart strumID

  /// <summary>
  /// Number of steps per measure in generated percussion rows; Assign sets it to the time
  /// signature's beats, Setup to the most common clap row length.
  /// </summary>
  private int _percReso = 4;                     // use time signature to assign resolution

  public TransposeType selectedTranspose { get; private set; }

  public SongTranslation translation;
  public SongTranslation.Translator translator;

  /// <summary>
  /// Semitone offset derived in Assign from the gap between keySignature.fifths and the score's
  /// key, folded up by 12 when negative.
  /// </summary>
  public int transpose;

  public bool isProChordXml;
  /// <summary>
  /// Set once createLimitedLyrics has filled the rows; createSongRows clears it so rebuilt rows get
  /// fresh limited strings.
  /// </summary>
  private bool limitedLyricsCreated;
  /// <summary>
  /// True when rows follow lyric line breaks (createSongRows) and false when there is one row per
  /// measure (ComposeSongRows); UseTransposeType uses it to decide between rebuilding rows and just
  /// swapping their chords.
  /// </summary>
  private bool rowsPerLyricLine;

  #region coding
  /// <summary>
  /// Order matters here: the Voice header pass must set timeSignature and translator before any
  /// part is parsed, chords and lyrics must exist before rows are composed, and _percReso must be
  /// set before the metronome is built.
  /// </summary>
  public void Assign(string xml) {
    this.xml = xml;

    Score score = MusicXmlReader.GetScoreFromXml(xml);
    foreach (Domain.Part part in score.Parts) {
      // Only the first part named "Voice" is read for the header values; the break below stops the
      // search there.
      if (part.Name.Equals("Voice")) {
        // Tempo, time signature, strum and key all come from the first measure, so later changes
        // in the score are not picked up.
        Domain.Measure measure = part.Measures.First();
        length = part.Measures.Count;
        tempo = new Tempo(measure.Tempo, (uint)length);
        timeSignature = new TimeSignature(measure.Attributes.Time.Beats, measure.Attributes.Time.Type);
        // A strumPattern that is already set is kept, so an override assigned before Assign
        // survives parsing.
        if (measure.Strum != null && strumPattern == null) {
          strumPattern = StrumCollection.Instance.getStrumByID("strum-" + measure.Strum);
        }
        int fifths = measure.Attributes.Key.Fifths;
        int songFifth = keySignature.fifths;
        int fifthsDifference = songFifth - fifths;
        // Example: song key fifths 2 and score key fifths 3 give -1, folded to 11; song fifths 3
        // and score fifths 1 give 2.
        transpose = (fifthsDifference < 0) ? (fifthsDifference + 12) : fifthsDifference;

        if (translation != null) {
          // The translator has to exist before the part loop below, because melody, bass and chord
          // parsing pass their pitches and chord names through it.
          translator = translation.TranslatorForSong(this);
        }

        break;
      }
    }

    foreach (Domain.Part part in score.Parts) {
      switch (part.Name) {
        // One Voice part feeds melody, lyrics and chords, so all three lists end up with the same
        // number of measures, which ComposeSongRows relies on when it indexes lyrics by chord
        // measure.
        case "Voice":
          // These will be using the translator to apply song-specific translations to the median pitch and chords.
          AssignMelody(part);
          AssignLyrics(part);
          AssignChords(part);
          break;
        case "Bass":
          AssignBass(part);
          break;
        case "Drums":
          AssignDrums(part);
          break;
        default:
          Debug.LogWarning("Ignoring unsupported part '" + part.Name + "'\n");
          break;
      }
    }

    if (bass == null) {
      // A score without a Bass part still gets an empty list, so the bass transposition below has
      // something to walk.
      bass = new List<List<MelodyNote>>();
    }

    foreach (var measure in melody) {
      foreach (var note in measure) {
        if (note.pitch > maxPitch) maxPitch = note.pitch;
        // The pitch > 0 test keeps rests, which carry pitch -1, from pulling minPitch down.
        if (note.pitch < minPitch && note.pitch > 0) minPitch = note.pitch;
      }
    }

    // claps are taken from the snares
    if (snares == null) {
      kicks = Enumerable.Range(0, length).Select(i => new List<string>()).ToList();
      snares = Enumerable.Range(0, length).Select(i => new List<string>()).ToList();
      hihats = Enumerable.Range(0, length).Select(i => new List<string>()).ToList();
    }
    // claps and snares are the same list object, so a change to either shows up in the other.
    claps = snares;

    selectedTranspose = TransposeType.Normal;

    normalChords = chords;
    normalMelody = melody;
    normalBass = bass;

    // Each chord transposition is all-or-nothing; when it returns null the matching melody and
    // bass variants are not built and CanTransposeUp or CanTransposeDown reports false.
    upChords = TransposeChordsUp(normalChords);
    downChords = TransposeChordsDown(normalChords);

    if (upChords != null) {
      upMelody = TransposeMelodyUp(melody);
      upBass = TransposeBass(bass, TransposeType.TransposedUp);
    }

    if (downChords != null) {
      downMelody = TransposeMelodyDown(melody);
      downBass = TransposeBass(bass, TransposeType.TransposedDown);
    }

    // Builds one row per measure and sets rowsPerLyricLine false, so transposing later only swaps
    // the chord list inside each row.
    ComposeSongRows();

    // createMetronome reads _percReso, so it has to be set first.
    _percReso = timeSignature.beats;

    metronome = createMetronome();
    strums = createStrums();

    createLimitedLyrics();
  }

  /// <summary>
  /// Melody note starts reset to 0 at each measure, so they are fractions within their own measure;
  /// prev persists across measures, so a tie can lengthen a note from the previous measure beyond
  /// 1.0.
  /// </summary>
  private void AssignMelody(Domain.Part part) {
    melody = new List<List<MelodyNote>>();
    MelodyNote prev = null;

    int divisions = 1;

    foreach (var measure in part.Measures) {
      if (measure.Attributes != null) {
        // divisions carries over from the last measure that declared attributes, as MusicXML only
        // restates it when it changes.
        divisions = measure.Attributes.Divisions;
      }

      int start = 0;
      var melodyMeasure = new List<MelodyNote>();
      foreach (Domain.MeasureElement measureElement in measure.MeasureElements) {
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note note = measureElement.Element as Domain.Note;
            if (note.Tie == Domain.Note.TieType.Continue || note.Tie == Domain.Note.TieType.Stop) {
              // Tie continue and stop notes do not create a note; their duration is added to the
              // note that opened the tie.
              prev.length += Bars(note.Duration, divisions, timeSignature);
            } else {
              prev = MelodyNoteForNote(note, start, divisions, timeSignature, translator);
              melodyMeasure.Add(prev);
            }
            // Tied notes still advance the position, so the next note keeps its correct onset.
            start += note.Duration;
            break;
          case MeasureElementType.Backup:
            break;
          case MeasureElementType.Forward:
            break;
          case MeasureElementType.Harmony:
            break;
          default:
            break;
        }
      }
      melody.Add(melodyMeasure);
    }
  }

  private void AssignLyrics(Domain.Part part) {
    lyrics = new List<List<LyricWord>>(100);
    int divisions = 1;

    foreach (Domain.Measure measure in part.Measures) {
      if (measure.Attributes != null) {
        divisions = measure.Attributes.Divisions;
      }

      // Chop off extraneous syllabic lyrics at end of measure
      int lastIndex = measure.MeasureElements.Count;
      // First pass: records the index of the last note in the measure that carries lyric text,
      // leaving lastIndex at Count when there is none, so nothing gets chopped.
      for (int index = 0; index < measure.MeasureElements.Count; index++) {
        Domain.MeasureElement measureElement = measure.MeasureElements[index];
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note measureElementNote = measureElement.Element as Domain.Note;
            if (!String.IsNullOrEmpty(measureElementNote.Lyric.Text)) {
              lastIndex = index;
            }
            break;
        }
      }


      int start = 0;
      var lyricWords = new List<LyricWord>();
      LyricWord previousWord = null;
      for (int index = 0; index < measure.MeasureElements.Count; index++) {
        Domain.MeasureElement measureElement = measure.MeasureElements[index];
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note note = measureElement.Element as Domain.Note;
            if (!String.IsNullOrEmpty(note.Lyric.Text)) {
              // A Begin or Middle syllable at that last index means the word goes on in the next
              // measure, so it gets a trailing hyphen: "hap" becomes "hap-".
              bool chopSyllabicLyric = (index == lastIndex) && (note.Lyric.Syllabic == Syllabic.Begin || note.Lyric.Syllabic == Syllabic.Middle);
              string lyric = note.Lyric.Text + (chopSyllabicLyric ? "-" : String.Empty);
              float lyricstart = Bars(start, divisions, timeSignature);
              float lyriclength = Bars(note.Duration, divisions, timeSignature);

              // Begin, None and Single syllables, or the first lyric of a measure, open a new
              // word; Middle and End syllables are appended, so "hap" (Begin) plus "py" (End)
              // becomes "happy", with the lengths added together.
              if (previousWord == null || note.Lyric.Syllabic == Syllabic.Begin
                  || note.Lyric.Syllabic == Syllabic.None || note.Lyric.Syllabic == Syllabic.Single) {
                previousWord = new LyricWord(lyric, lyricstart, lyriclength);
                lyricWords.Add(previousWord);
              } else {
                // attach to previous
                previousWord.lyric += lyric;
                previousWord.length += lyriclength;
              }
            }
            // Every note advances the position, including notes without lyrics, so word starts
            // stay aligned with the melody.
            start += note.Duration;
            break;
        }
      }
      lyrics.Add(lyricWords);
    }
  }
  
  /// <summary>
  /// Chord starts are absolute: measure index plus the fraction within the measure. Each new chord
  /// first runs to the end of its measure, then the next harmony in the same measure trims it.
  /// </summary>
  private void AssignChords(Domain.Part part) {
    chords = new List<List<Chord>>();
    int divisions = 1;
    int measureCount = 0;
    foreach (Domain.Measure measure in part.Measures) {
      if (measure.Attributes != null) {
        divisions = measure.Attributes.Divisions;
      }

      List<Chord> cl = new List<Chord>();
      Chord pc = null;
      int start = 0;

      foreach (Domain.MeasureElement measureElement in measure.MeasureElements) {
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note note = measureElement.Element as Domain.Note;
            start += note.Duration;
            break;
          case MeasureElementType.Harmony:
            // with the "strum-1-1" pattern only the first chord of a measure is kept
            if (!cl.IsEmpty() && (strumPattern != null && strumPattern.ID == "strum-1-1")) {
              break;
            }
            Domain.Harmony harmony = measureElement.Element as Domain.Harmony;
            // An explicit harmony offset takes priority over the running note position; a harmony
            // placed before any note starts at 0.
            float cstart = Bars((harmony.Offset != null) ? harmony.Offset.value : start, divisions, timeSignature);
            float clength = 1.0f - cstart;
            if (pc != null) {
              // Example: in measure 3, chords at 0 and 0.5 start at 3.0 and 3.5; the first one's
              // length goes from 1.0 to 3.5 - 3.0 = 0.5, and the second keeps 1.0 - 0.5 = 0.5.
              pc.length = measureCount + cstart - pc.start;
            }
            // pc is reset for each measure, so a measure's last chord keeps its run to the end of
            // the measure.
            pc = new Chord(translator != null ? translator.TranslateChord(harmony.Chord) : harmony.Chord, measureCount + cstart, clength, Chord.StrumDirection.Down);
            cl.Add(pc);
            break;
        }
      }
      measureCount++;
      chords.Add(cl);
    }
  }

  /// <summary>
  /// Unlike the melody, start is not reset per measure, so bass note starts count divisions from
  /// the beginning of the part. Rests are skipped, and only tie stops lengthen the previous note.
  /// </summary>
  private void AssignBass(Domain.Part part) {
    bass = new List<List<MelodyNote>>();
    MelodyNote prev = null;

    int divisions = 1;
    int start = 0;

    foreach (var measure in part.Measures) {
      if (measure.Attributes != null) {
        divisions = measure.Attributes.Divisions;
      }

      var bassMeasure = new List<MelodyNote>();
      foreach (Domain.MeasureElement measureElement in measure.MeasureElements) {
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note note = measureElement.Element as Domain.Note;
            if (note.Tie == Domain.Note.TieType.Stop) {
              prev.length += Bars(note.Duration, divisions, timeSignature);
            } else if (!note.IsRest) {
              prev = MelodyNoteForNote(note, start, divisions, timeSignature, translator);
              bassMeasure.Add(prev);
            }
            start += note.Duration;
            break;
          case MeasureElementType.Backup:
            break;
          case MeasureElementType.Forward:
            break;
          case MeasureElementType.Harmony:
            break;
          default:
            break;
        }
      }
      bass.Add(bassMeasure);
    }
  }

  private void AssignDrums(Domain.Part part) {
    // Maps an instrument's sound key to the index of the track it feeds: 0 for kicks, 1 for
    // snares, 2 for hi-hats; keys not listed are dropped.
    Dictionary<int, int> kitDrumSoundToKickSnarehatSong = new Dictionary<int, int> {
          { 36, 0 },
          { 37, 0 },
          { 39, 1 },
          { 40, 1 },
          { 41, 1 },
          { 43, 2 },
          { 45, 2 },
          { 47, 2 },
      };

    kicks = new List<List<string>>();
    snares = new List<List<string>>();
    hihats = new List<List<string>>();

    var instrumentById = new Dictionary<string, Instrument>();
    foreach (Instrument instrument in part.Instruments) {
      // Notes refer to instruments by id, and each note's instrument id has to be present here or
      // the lookup below throws.
      instrumentById[instrument.Id] = instrument;
    }

    int divisions = 1;
    // lastStart holds the onset of the most recent non-chord note, so chord tones stacked on it
    // record the same position; start is not reset per measure.
    int start = 0, lastStart = 0;
    foreach (Domain.Measure measure in part.Measures) {
      var isc = new List<List<string>>() { new List<string>(), new List<string>(), new List<string>() };
      if (measure.Attributes != null) {
        divisions = measure.Attributes.Divisions;
      }

      foreach (Domain.MeasureElement measureElement in measure.MeasureElements) {
        switch (measureElement.Type) {
          case MeasureElementType.Note:
            Domain.Note note = measureElement.Element as Domain.Note;
            // Chord tones share the onset of the note before them. Example: a note at 0 with
            // duration 2 sets lastStart 0 and start 2, and a chord tone after it is still recorded
            // at 0.
            if (!note.IsChordTone) {
              lastStart = start;
              start += note.Duration;
            }
            if (!note.IsRest && note.Tie != Domain.Note.TieType.Stop) {
              int songSound = instrumentById[note.Instrument].Key;
              if (kitDrumSoundToKickSnarehatSong.ContainsKey(songSound)) {
                // Hits are stored as the string form of their position in measures.
                isc[kitDrumSoundToKickSnarehatSong[songSound]].Add(Bars(lastStart, divisions, timeSignature).ToString());
              }
            }
            break;
          case MeasureElementType.Backup:
            Domain.Backup backup = measureElement.Element as Domain.Backup;
            // Backup and Forward move the cursor for another voice, so overlapping drum voices in
            // one measure land at their own onsets.
            start -= backup.Duration;
            break;
          case MeasureElementType.Forward:
            Domain.Forward forward = measureElement.Element as Domain.Forward;
            start += forward.Duration;
            break;
          case MeasureElementType.Harmony:
            break;
          default:
            break;
        }
      }
      kicks.Add(isc[0]);
      snares.Add(isc[1]);
      hihats.Add(isc[2]);
    }
  }

  private void ComposeSongRows() {
    // One row per chord measure, with startBeat as the measure index and a length of 1; lyrics
    // must have at least as many measures as chords.
    songRows = new List<SongRow>();
    rowsPerLyricLine = false;

    for (int i = 0; i < chords.Count; i++) {
      SongRow row = new SongRow();
      row.startBeat = i;
      row.lengthInBeats = 1;

      row.chords = chords[i];
      row.lyricsString = ComposeLyricsString(lyrics[i]);

      songRows.Add(row);
    }
  }

  /// <summary>
  /// Pads each word with spaces in proportion to the time gap after it, so text spreads across the
  /// row roughly as the notes do; it changes the passed list in place, inserting a blank leading
  /// word and appending spaces to lyric strings.
  /// </summary>
  private string ComposeLyricsString(List<LyricWord> words) {
    string word = string.Empty;
    if (words.Count > 0) {
      // A first word that starts late gets a blank word from 0 to its start, e.g. a word at 0.25
      // adds a blank of length 0.25, so the leading gap is padded too.
      if (words.First().start > 0) {
        words.Insert(0, new LyricWord(string.Empty, 0.0f, words.First().start));
      }

      int[] lengths = new int[words.Count];
      float[] gapLength = new float[words.Count];

      for (int i = 0; i < words.Count; i++) {
        float nextStart = ((i < words.Count - 1) ? words[i + 1].start : 1.0f);
        // Gap runs to the next word's start, or to the end of the measure (1.0) for the last word.
        gapLength[i] = nextStart - words[i].start;
        lengths[i] = words[i].lyric.Length;
      }

      int totalLength = lengths.Sum();
      int lastWordLength = lengths.Last();
      int allWordLength = totalLength - lastWordLength;

      float wordAreaWidth = (float)allWordLength / totalLength;
      float notesPerBeat = words.Last().start / wordAreaWidth;

      // Example: "hello" at 0 and "world" at 0.5 give lengths 5 and 5, a wordAreaWidth of 0.5,
      // notesPerBeat 1 and round(1 * 5) = 5, so the 20-character floor applies.
      int charsToDisplay = Math.Max(20, Mathf.RoundToInt(notesPerBeat * allWordLength)); // Rows always get at least 20 chars
      int remainingSpace = Math.Min(charsToDisplay, 100);                                // Chars should never exceed 100/row

      for (int i = 0; i < words.Count - 1; i++) {
        int paddedSpace = Math.Min(remainingSpace, Mathf.RoundToInt(gapLength[i] * charsToDisplay));
        if (paddedSpace > lengths[i]) {
          // Continuing the example: the gap of 0.5 allows min(20, round(0.5 * 20)) = 10
          // characters, so "hello" gets round(2 * (10 - 5)) = 10 spaces and 10 characters of
          // budget remain.
          words[i].lyric += new string(' ', Mathf.RoundToInt(2 * (paddedSpace - lengths[i])));
        }
        remainingSpace -= paddedSpace;
      }
      // The last word's padding scales with its own gap and the budget left over: 6 * 0.5 * 10 =
      // 30 spaces in the example.
      words.Last().lyric += new string(' ', Mathf.RoundToInt(6 * gapLength.Last() * remainingSpace));

      word += Utility.Extensions.Join(" ", words, w => w.lyric);
    }

    return word;
  }

  /// <summary>
  /// Converts a number of steps (in divisions) into a fraction of a measure for the given time signature.
  /// </summary>
  private static float Bars(int steps, int divisions, TimeSignature time) {
    // Steps per measure are 4 * divisions * beats / type; with 2 divisions in 4/4 that is 8, so 4
    // steps give 0.5, and in 6/8 a measure holds 6 steps.
    return steps / (4.0f * divisions * time.beats / time.type);
  }

  /// <summary>
  /// Generates a MelodyNote with normalized distance (bar) and length (in bars).
  /// </summary>
  private static MelodyNote MelodyNoteForNote(Domain.Note note, int begin, int divisions, TimeSignature time, SongTranslation.Translator translator) {
    // note dependent
    float volume = note.IsRest ? 0.0f : 1.0f;
    // Rests get pitch -1 and volume 0, the marker the min/max scan and the transposers skip; a
    // natural C in octave 5 gives 60.
    int pitch = note.IsRest ? -1 : 12 * note.Pitch.Octave + stepToPitch[note.Pitch.Step.ToString()] + note.Pitch.Alter;

    // performance dependent
    float start = Bars(begin, divisions, time);
    float length = Bars(note.Duration, divisions, time);

    // Only the pitch goes through the translator; start and length come from the score unchanged.
    return new MelodyNote(translator != null ? translator.TranslatePitch(pitch) : pitch, volume, start, length);
  }


  public bool HasStrumming() {
    // "strum-none" and an empty id count as no strumming, just like a missing pattern.
    return strumPattern != null && !String.IsNullOrEmpty(strumPattern.ID) && strumPattern.ID != "strum-none";
  }

  public Song CatalogEntry() {
    // Copies catalog metadata only: parsed tracks, rows and xml are left unset, chordNames gets
    // its own list, and strumPattern, translation and translator are shared references.
    Song song = new Song();

    song.songIdInList = songIdInList;
    song.artist = artist;
    song.title = title;

    song.timeSignature = timeSignature;
    song.keySignature = keySignature;

    song.isFree = isFree;
    song.isGift = isGift;
    song.isProChordXml = isProChordXml;
    song.isDLCSong = isDLCSong;

    song.appleId = appleId;
    song.timestamp = timestamp;

    song.downloadUrl = downloadUrl;
    song.similarUrl = similarUrl;

    song.strumPattern = strumPattern;
    song.originalStrumID = originalStrumID;

    song.chordLevel = chordLevel;
    song.chordNames = new List<string>(chordNames);

    song.translation = translation;
    song.translator = translator;

    song.transpose = transpose;

    song.originalCategory = originalCategory;
    // genre is derived again from the category instead of copied, so it matches what
    // SetGenreWithCategory gives for originalCategory.
    song.SetGenreWithCategory(originalCategory);

    song.shouldPreviewDelegate = shouldPreviewDelegate;

    return song;
  }

  /// <summary>
  /// Expects chords, melody, claps, lyrics and lyricLineBreaks to be filled in already; rows must
  /// be built before createBassGuitar, and _percReso before the metronome and synthesised drums.
  /// </summary>
  public void Setup() {
    selectedTranspose = TransposeType.Normal;
    normalChords = chords;
    normalMelody = melody;
    // As in Assign, melody variants are built only for directions whose chords transpose.
    upChords = TransposeChordsUp(normalChords);
    downChords = TransposeChordsDown(normalChords);
    if (upChords != null) {
      upMelody = TransposeMelodyUp(melody);
    }
    if (downChords != null) {
      downMelody = TransposeMelodyDown(melody);
    }

    // Rows follow lyric line breaks here, so UseTransposeType rebuilds them rather than swapping
    // chords.
    createSongRows();

    _percReso = calcPercReso();

    metronome = createMetronome();
    if (kicks == null || kicks.Count == 0) {
      // Only empty tracks are synthesised; any kicks, hi-hats or snares already present are kept.
      kicks = createBass();
    }
    if (hihats == null || hihats.Count == 0) {
      hihats = createHiHats();
    }
    if (snares == null || snares.Count == 0) {
      snares = createSnares();
    }

    // The bass line is built from kicks and row chords every time, replacing any bass list set
    // before.
    bass = createBassGuitar();
    normalBass = bass;

    if (upChords != null) {
      // Bass variants are made from the synthesised line, not from any parsed Bass part.
      upBass = TransposeBass(bass, TransposeType.TransposedUp);
    }

    if (downChords != null) {
      downBass = TransposeBass(bass, TransposeType.TransposedDown);
    }

    strums = createStrums();

    createLimitedLyrics();
  }

  public IEnumerable<Chord> Chords() {
    // Lazy iterator over the current rows' chords in row order; it reads songRows when enumerated,
    // so rows rebuilt by a transpose show up in a new enumeration.
    for (int songRowIndex = 0; songRowIndex < songRows.Count; ++songRowIndex) {
      SongRow songRow = songRows[songRowIndex];

      for (int chordIndex = 0; chordIndex < songRow.chords.Count; ++chordIndex) {
        yield return songRow.chords[chordIndex];
      }
    }
  }

  public void SetGenreWithCategory(string category) {
    // Matching is case-insensitive and the first hit wins, so "Pop Rock" maps to Pop because "pop"
    // is tested before "rock".
    category = category != null ? category.ToLower() : null;
    if (category == null) {
      genre = Genre.Other;
    }
    else if (category.Contains("pop")) {
      genre = Genre.Pop;
    } else if (category.Contains("country")) {
      genre = Genre.Country;
    } else if (category.Contains("rock")) {
      genre = Genre.Rock;
    } else if (category.Contains("worship")) {
      genre = Genre.Christian;
    } else if (category.Contains("children")) {
      genre = Genre.Children;
    } else {
      genre = Genre.Other;
    }
  }

  #region Transposing
  /// <summary>
  /// Checks if the melody can be transposed up while staying within the displayable pitch range.
  /// </summary>
  /// <returns>Returns if it's possible to transpose the melody up</returns>
  private bool IsMelodyTransposingUpPossibleClamped() {
    // Either the plain shift fits under 72, or the range can still be kept at or above 36 on the
    // low side. Example: maxPitch 68 fails the first test (75), and minPitch 50 passes the second
    // (45).
    if ((maxPitch + 7) <= 72) {
      return true;
    }

    if (minPitch - 5 >= 36) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Mirror of the up check: either the plain shift stays at or above 36, or the high side stays at
  /// or below 72.
  /// </summary>
  private bool IsMelodyTransposingDownPossibleClamped() {
    if ((minPitch - 7) >= 36) {
      return true;
    }

    if (maxPitch + 5 <= 72) {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Transposes the chords up.
  /// This also verifies that the chord can be used in the targeted level.
  /// </summary>
  /// <returns>
  /// The chords transposed up, or null if a chord can't be used.
  /// </returns>
  /// <param name="tChords">Chords to-be-transposed.</param>
  private List<List<Chord>> TransposeChordsUp(List<List<Chord>> tChords) {
    // Builds new Chord objects with the same start and length and strum direction Down; the first
    // chord that ChordService cannot transpose, or that is not valid at the current chord level,
    // makes the whole result null.
    List<List<Chord>> transposed = new List<List<Chord>>();
    List<Chord> transposedMeasure = new List<Chord>();

    foreach (List<Chord> measure in tChords) {
      transposedMeasure = new List<Chord>();

      foreach (Chord chord in measure) {
        string transposedChord = ChordService.TransposeUp(chord.id);

        if (transposedChord == null || !ChordService.IsValidForCurrentChordLevel(ChordService.ChordForCurrentChordLevel(transposedChord))) {
          return null;
        }

        Chord transposedChordObj = new Chord(transposedChord, chord.start, chord.length, Chord.StrumDirection.Down);
        transposedMeasure.Add(transposedChordObj);
      }

      transposed.Add(transposedMeasure);
    }

    return transposed;
  }

  /// <summary>
  /// Transposes the chords down.
  /// This also verifies that the chord can be used in the targeted level.
  /// </summary>
  /// <returns>
  /// The chords transposed down, or null if a chord can't be used.
  /// </returns>
  /// <param name="tChords">Chords to-be-transposed.</param>
  private List<List<Chord>> TransposeChordsDown(List<List<Chord>> tChords) {
    // Same all-or-nothing rule as TransposeChordsUp, using ChordService.TransposeDown.
    List<List<Chord>> transposed = new List<List<Chord>>();
    List<Chord> transposedMeasure = new List<Chord>();

    foreach (List<Chord> measure in tChords) {
      transposedMeasure = new List<Chord>();

      foreach (Chord chord in measure) {
        string transposedChord = ChordService.TransposeDown(chord.id);

        if (transposedChord == null || !ChordService.IsValidForCurrentChordLevel(ChordService.ChordForCurrentChordLevel(transposedChord))) {
          return null;
        }

        Chord transposedChordObj = new Chord(transposedChord, chord.start, chord.length, Chord.StrumDirection.Down);
        transposedMeasure.Add(transposedChordObj);
      }

      transposed.Add(transposedMeasure);
    }

    return transposed;
  }

  /// <summary>
  /// Transposes the melody down, shifting it an octave up again if it would get too low.
  /// </summary>
  /// <returns>
  /// The melody transposed down.
  /// </returns>
  /// <param name="tMelodies">Melodies to-be-transposed.</param>
  private List<List<MelodyNote>> TransposeMelodyDown(List<List<MelodyNote>> tMelodies) {
    // null entries and rests (pitch -1) are passed through as the same objects. When the clamped
    // check passes and the whole song's minPitch is below 43, every note goes up an extra 12, so
    // the octave shift is uniform rather than per note.
    if (IsMelodyTransposingDownPossibleClamped()) {
      List<List<MelodyNote>> transposed = new List<List<MelodyNote>>();
      List<MelodyNote> transposedMeasure = new List<MelodyNote>();

      foreach (List<MelodyNote> measure in tMelodies) {
        transposedMeasure = new List<MelodyNote>();

        foreach (MelodyNote note in measure) {
          // Only transpose valid and actually available notes
          if (note == null || note.pitch == -1) {
            transposedMeasure.Add(note);
            continue;
          }

          MelodyNote transposedNote = note.GetDownTransposedNoteFromThis();
          if (minPitch < 43) {
            transposedNote.pitch += 12;
          }

          transposedMeasure.Add(transposedNote);
        }

        transposed.Add(transposedMeasure);
      }

      return transposed;
    }

    // When the clamped check fails, notes are transposed with no octave correction.
    List<List<MelodyNote>> transposed2 = new List<List<MelodyNote>>();
    List<MelodyNote> transposedMeasure2 = new List<MelodyNote>();

    foreach (List<MelodyNote> measure in tMelodies) {
      transposedMeasure2 = new List<MelodyNote>();

      foreach (MelodyNote note in measure) {
        // Only transpose valid and actually available notes
        if (note == null || note.pitch == -1) {
          transposedMeasure2.Add(note);
          continue;
        }

        MelodyNote transposedNote = note.GetDownTransposedNoteFromThis();

        transposedMeasure2.Add(transposedNote);
      }

      transposed2.Add(transposedMeasure2);
    }

    return transposed2;
  }

  /// <summary>
  /// Transposes the melody up, shifting it an octave down again if it would get too high.
  /// </summary>
  /// <returns>The melody transposed up.</returns>
  /// <param name="tMelodies">Melodies to-be-transposed.</param>
  private List<List<MelodyNote>> TransposeMelodyUp(List<List<MelodyNote>> tMelodies) {
    // Mirror of TransposeMelodyDown: with the clamped check passing and the song's maxPitch above
    // 65, every transposed note drops 12.
    if (IsMelodyTransposingUpPossibleClamped()) {
      List<List<MelodyNote>> transposed = new List<List<MelodyNote>>();
      List<MelodyNote> transposedMeasure = new List<MelodyNote>();

      foreach (List<MelodyNote> measure in tMelodies) {
        transposedMeasure = new List<MelodyNote>();

        foreach (MelodyNote note in measure) {
          // Only transpose valid and actually available notes
          if (note == null || note.pitch == -1) {
            transposedMeasure.Add(note);
            continue;
          }

          MelodyNote transposedNote = note.GetUpTransposedNoteFromThis();
          if (maxPitch > 65) {
            transposedNote.pitch -= 12;
          }

          transposedMeasure.Add(transposedNote);
        }

        transposed.Add(transposedMeasure);
      }

      return transposed;
    }

    List<List<MelodyNote>> transposed2 = new List<List<MelodyNote>>();
    List<MelodyNote> transposedMeasure2 = new List<MelodyNote>();

    foreach (List<MelodyNote> measure in tMelodies) {
      transposedMeasure2 = new List<MelodyNote>();

      foreach (MelodyNote note in measure) {
        // Only transpose valid and actually available notes
        if (note == null || note.pitch == -1) {
          transposedMeasure2.Add(note);
          continue;
        }

        MelodyNote transposedNote = note.GetUpTransposedNoteFromThis();

        transposedMeasure2.Add(transposedNote);
      }

      transposed2.Add(transposedMeasure2);
    }

    return transposed2;
  }

  /// <summary>
  /// Transposes the bass of the song.
  /// </summary>
  /// <returns>The bass transposed.</returns>
  /// <param name="bassMeasures">Bass Measures.</param>
  /// <param name="transpose">Transposed?</param>
  private List<List<MelodyNote>> TransposeBass(List<List<MelodyNote>> bassMeasures, TransposeType transpose) {
    // No octave correction is applied to the bass; with TransposeType.Normal the result is new
    // lists holding the same note objects.
    List<List<MelodyNote>> transposed = new List<List<MelodyNote>>();
    List<MelodyNote> transposedMeasure = new List<MelodyNote>();

    foreach (List<MelodyNote> measure in bassMeasures) {
      transposedMeasure = new List<MelodyNote>();

      foreach (MelodyNote note in measure) {
        // Only transpose valid and actually available notes
        if (note == null || note.pitch == -1 || transpose == TransposeType.Normal) {
          transposedMeasure.Add(note);
          continue;
        }

        transposedMeasure.Add(transpose == TransposeType.TransposedDown ? note.GetDownTransposedNoteFromThis() : note.GetUpTransposedNoteFromThis());
      }

      transposed.Add(transposedMeasure);
    }

    return transposed;
  }
  #endregion

  #region TransposeUtility
  public bool CanTransposeUp() {
    // Only meaningful after Assign or Setup has tried the transposition.
    return (upChords != null);
  }

  public bool CanTransposeDown() {
    return (downChords != null);
  }

  /// <summary>
  /// The chosen variant must be non-null, which CanTransposeUp and CanTransposeDown report; picking
  /// the current type returns early and leaves rows untouched.
  /// </summary>
  public void UseTransposeType(TransposeType type) {
    if (type == selectedTranspose) {
      return;
    }

    selectedTranspose = type;
    switch (type) {
      case TransposeType.Normal:
        chords = normalChords;
        melody = normalMelody;
        bass = normalBass;
        break;
      case TransposeType.TransposedDown:
        chords = downChords;
        melody = downMelody;
        bass = downBass;
        break;
      case TransposeType.TransposedUp:
        chords = upChords;
        melody = upMelody;
        bass = upBass;
        break;
    }

    // Rows built from lyric lines cut chords across measures, so they are rebuilt, and
    // createSongRows clears the limited-lyrics flag so createLimitedLyrics runs again; per-measure
    // rows just receive the new measure lists, which needs as many rows as chord measures.
    if (rowsPerLyricLine) {
      createSongRows();
      createLimitedLyrics();
    } else {
      for (int i = 0; i < chords.Count; ++i) {
        songRows[i].chords = chords[i];
      }
    }

    strums = createStrums();
  }
  #endregion

  public HashSet<string> usedChords() {
    var usedchords = new HashSet<string>();
    foreach (var stream in chords) {
      foreach (var chord in stream) {
        usedchords.Add(chord.id);
      }
    }
    // Ids come from the currently selected variant, so the set changes after a transpose.
    usedchords.Remove("_"); // we don't want the empty-chord placeholder to be considered a part of the song
    return usedchords;
  }

  public float songLength {
    get {
      // tempo.beats is scaled by 4 * beats / type, the quarter notes per measure. Example:
      // tempo.beats 10 in 4/4 at 120 bpm gives 40 beats * 0.5 s = 20 s.
      float beat = tempo.beats * 4.0f * timeSignature.beats / timeSignature.type;
      float secPerBeat = 60.0f / tempo.bpm;
      return beat * secPerBeat;
    }
  }

  public int getCurrentRowForBeat(float timeBeats) {
    // Linear scan over rows measured in measures; a beat that falls in no row, including one past
    // the end, maps to the last index, and empty songRows yields -1.
    for (var i = 0; i < songRows.Count; i++) {
      SongRow currentrow = songRows[i];

      if (currentrow.startBeat<=timeBeats && currentrow.startBeat+currentrow.lengthInBeats>timeBeats) // check against current row
        return i;
    }

    return songRows.Count-1;
  }

  public int getCurrentRowForTimeinterval(float timeInSecs) {
    // One measure lasts 240 * beats / type / bpm seconds, e.g. 2 s in 4/4 at 120 bpm, so 5 s
    // becomes 2.5 measures.
    float timeInBeats = timeInSecs / (240.0f * timeSignature.beats / timeSignature.type / tempo.bpm);
    return getCurrentRowForBeat(timeInBeats);
  }

  override public string ToString() {
    // The bassRows figure counts kick rows.
    return "[Song "+title+", id="+songId+", idInList="+songIdInList + ", Artist=" + artist +
      ", chordRows=" + (chords != null ? chords.Count : 0) +
      ", lyricRows=" + (lyrics != null ? lyrics.Count : 0) +
      ", clapRows=" + (claps != null ? claps.Count : 0) +
      ", bassRows=" + (kicks != null ? kicks.Count : 0) +
      ", hiHatRows=" + (hihats != null ? hihats.Count : 0) +
      ", snareRows=" + (snares != null ? snares.Count : 0) +
      "]";
  }

  private void padChords(int newLength) {
    // Appends empty measures until chords reaches newLength; a shorter or equal newLength leaves
    // the list as it is.
    int length = chords.Count;
    int padamt = newLength - length;

    if (padamt > 0)
      for (int i = 0; i < padamt; i++) {
        chords.Add(new List<Chord>());
      }
  }

  private void padKicks(int newLength) {
    // createBassGuitar pads kicks this way so kicks[i] exists for every song row.
    int length = kicks.Count;
    int padamt = newLength - length;

    if (padamt > 0)
      for (int i = 0; i < padamt; i++) {
        kicks.Add(new List<string>());
      }
  }

  private List<List<string>> createBass() {
    // A clap row with at least one "1" gets a generated kick row of _percReso steps; a row without
    // claps is reused as the kick row itself, so the two share one list object.
    List<List<string>> newKicks = new List<List<string>>();
    int len = claps.Count;
    for (int i = 0; i < len; i++) {
      List<string> clapRow = claps[i];
      int numclaps = getNumClapsPerRow(clapRow);
      List<string> kickRow;
      if (numclaps > 0) {
        kickRow = createBassRow(_percReso);
      } else {
        kickRow = clapRow;
      }
      newKicks.Add(kickRow);
    }

    return newKicks;
  }

  private int getNumClapsPerRow(List<string> row) {
    int len = row.Count;
    int numclaps = 0;
    for (int i = 0; i < len; i++) {
      // Only the exact string "1" counts as a hit.
      if ("1" == row[i])// "1"
        numclaps++;
    }

    return numclaps;
  }

  private List<List<string>> createHiHats() {
    // One generated hi-hat row per clap row, all with the same _percReso pattern.
    List<List<string>> newHats = new List<List<string>>();
    int len = claps.Count;
    for (int i = 0; i < len; i++) {
      List<string> hatRow = createHiHatsRow(_percReso);
      newHats.Add(hatRow);
    }

    return newHats;
  }

  private List<List<string>> createSnares() {
    // The outer list is new, but each snare row is the same list object as its clap row.
    List<List<string>> newSnares = new List<List<string>>();
    foreach (List<string> iClaps in claps) {
      newSnares.Add(iClaps);
    }

    return newSnares;
  }

  private List<List<string>> createMetronome() {
    List<List<string>> newMetro = new List<List<string>>();
    int numrows = claps.Count;
    int divisions = _percReso;
    // Fine resolutions are halved for the click, e.g. 8 becomes 4 and 12 becomes 6, while 6 stays
    // 6.
    if (divisions >= 8) {
      divisions /= 2;
    }
    for (int i = 0; i < numrows; i++) {
      List<string> metroRow = createMetroRow(divisions);
      newMetro.Add(metroRow);
    }

    return newMetro;
  }

  private List<string> createMetroRow(int len) {
    var res = new List<string>();
    for (var i = 0; i < len; i++) {
      // "1" marks the first step of the measure and "2" every other one, so a length of 4 gives 1,
      // 2, 2, 2.
      if (i == 0)
        res.Add("1");
      else
        res.Add("2");
    }
    return res;
  }

  private List<string> createBassRow(int len) {
    List<string> res = new List<string>();
    int i = 0;
    // Lengths 3, 6 and 9 get a single kick on the first step; other lengths hit every len / 2
    // steps, so 4 gives 1, 0, 1, 0 and 8 hits steps 0 and 4.
    if (len == 3 || len == 6 || len == 9) {
      for (i = 0; i < len; i++) {
        if (i == 0)
          res.Add("1");
        else
          res.Add("0");
      }
    } else {
      for (i = 0; i < len; i++) {
        if (i % (len / 2) == 0)
          res.Add("1");
        else
          res.Add("0");
      }
    }
    return res;
  }

  private List<string> createHiHatsRow(int len) {
    List<string> res = new List<string>();
    int i = 0;
    // Small resolutions are doubled, so 4 gives 8 hi-hat steps and 3 gives 6.
    if (len <= 4) { // if 4 divisions or fewer, double it
      len *= 2;
    }

    // A fixed 24-step pattern written in groups of four; any other length gets a hit on every
    // step.
    if (len == 24) { // custom rhythm for 24 divisions
      res.Add("1");
      res.Add("0");
      res.Add("0");
      res.Add("1");

      res.Add("0");
      res.Add("1");
      res.Add("1");
      res.Add("0");

      res.Add("0");
      res.Add("1");
      res.Add("0");
      res.Add("1");

      res.Add("1");
      res.Add("0");
      res.Add("0");
      res.Add("1");

      res.Add("0");
      res.Add("1");
      res.Add("1");
      res.Add("0");

      res.Add("0");
      res.Add("1");
      res.Add("0");
      res.Add("1");
    } else {
      for (i = 0; i < len; i++) {
        res.Add("1");
      }
    }

    return res;
  }

  /// <summary>
  /// Derives bass notes from the kick steps and each row's chords, with pitch from
  /// ChordService.BaseNotePitchForChord and volume 1.5; it reads songRows, so rows have to be built
  /// first.
  /// </summary>
  private List<List<MelodyNote>> createBassGuitar() {
    List<List<MelodyNote>> newMelody = new List<List<MelodyNote>>();

    int kicklen = kicks.Count;
    int songlen = songRows.Count;
    if (kicklen < songlen) {
      padKicks(songlen);
    }

    for (int i = 0; i < songlen; i++) {
      SongRow tsr = songRows[i];
      List<MelodyNote> measure = new List<MelodyNote>();
      List<string> numKicks = kicks[i];
      int numchords = tsr.chords.Count;
      int numkicks = numKicks.Count;
      if (numchords == 0) {
        newMelody.Add(measure);
        continue;
      }


      // When a row has fewer chords than kick steps, it walks the kick steps and moves to the next
      // chord once that chord's row-relative start comes within 0.0625 of the step's time.
      if (numchords > 0 && numchords < numkicks) {
        // multiple kicks per row need special handling
        float floatLen = 1.0f / numkicks;

        int ch = 0;
        for (int j = 0; j < numkicks; j++) {
          if (ch + 1 < numchords) {
            Chord tChord = tsr.chords[ch + 1]; // chords don't shift over
            float cStart = tChord.start - tsr.startBeat;
            float t = (j * floatLen);
            if (cStart < (t + 0.0625f)) {// choose other chords if timing is close
              ch++;
            }
          }
          Chord tChord2 = tsr.chords[ch];

          if (numKicks[j] == "1") {
            float len = 0.0f;
            for (int k = j + 1; k < numKicks.Count; k++) {
              // Length adds one step for each later step up to and including the next "1".
              // Example: kicks 1,0,1,0 give floatLen 0.25; the hit at step 0 gets 0.5, and the hit
              // at step 2 gets 0.25.
              len += floatLen;
              if (numKicks[k] == "1") {
                break;
              }
            }
            float tvol = 1.5f; //  Kicks should be quite punchy
            int tpitch = ChordService.BaseNotePitchForChord(tChord2.id);
            // The start is the row index i plus the step fraction.
            float tstart = i + (j * floatLen);
            MelodyNote kn = new MelodyNote(tpitch, tvol, tstart, len);
            measure.Add(kn);
          }
        }
      } else {
        for (int j = 0; j < numchords; j++) {
          if (numkicks > 0) {
            MelodyNote kn = null;
            // Otherwise each chord takes the kick step at its share of the row: with 2 chords and
            // 4 steps, chords read steps 0 and 2.
            int times = (int)System.Math.Floor((float)j / numchords * numkicks);
            Chord tChord = tsr.chords[j];// chords don't shift over
            string tempHi = numKicks[times];
            if ("1" == tempHi) {// "1"
              float tvol = 1.5f; //  Kicks should be quite punchy
              int tpitch = ChordService.BaseNotePitchForChord(tChord.id);
              kn = new MelodyNote(tpitch, tvol, tChord.start, tChord.length);
            }
            // A chord whose step is not "1" adds a null entry, so measure lists can hold nulls;
            // the transposers pass nulls through unchanged.
            measure.Add(kn);
          }
        }
      }
      newMelody.Add(measure);
    }

    return newMelody;
  }

  private void createSongRows() {
    // Builds one row between each pair of adjacent lyricLineBreaks values, so there are Count - 1
    // rows; null breaks give no rows. Example: breaks 0, 2 and 4.5 make rows of length 2 and 2.5.
    List<SongRow> newRows = new List<SongRow>(50);

    float rstart = 0.0f;

    if (lyricLineBreaks != null) {
      for (int i = 0; i < lyricLineBreaks.Count - 1; i++) {
        SongRow row = new SongRow();
        row.startBeat = rstart;
        float rend = 0f;
        if (lyricLineBreaks.Count > (i + 1)) {
          rend = lyricLineBreaks[i + 1];
        }

        row.lengthInBeats = rend - rstart;

        // Chord positions are rebuilt by adding chord lengths from the start of the measure, not
        // taken from each chord's own start, and empty measures count as 1.
        float cstart = (float)System.Math.Floor((double)rstart);

        List<Chord> chordRow = new List<Chord>();
        for (int j = (int)System.Math.Floor((double)rstart); j < chords.Count; j++) {
          List<Chord> chordMeasure = chords[j];
          for (int k = 0; k < chordMeasure.Count; k++) {
            float clength = chordMeasure[k].length;
            string cid = chordMeasure[k].id;
            // A chord is kept when its running position falls between rstart and rend inclusive;
            // "_" placeholders are skipped but their length still advances the position.
            if ((cstart >= rstart) && (cstart <= rend) && (cid != "_")) {
              Chord newTChord = new Chord(cid, cstart, clength, Chord.StrumDirection.Down);

              chordRow.Add(newTChord);
            }
            cstart += clength;
            if (cstart > rend) {
              break;
            }
          }

          // handle measure with no chords (suspecting kicks without chords)
          if (chordMeasure.Count == 0) {
            cstart += 1;
          }
          if (cstart > rend) {
            break;
          }
        }

        float lstart = (float)System.Math.Floor((double)rstart);
        List<LyricWord> lyricRow = new List<LyricWord>();
        for (int j = (int)System.Math.Floor((double)rstart); j < lyrics.Count; j++) {
          List<LyricWord> lyricMeasure = lyrics[j];
          for (int k = 0; k < lyricMeasure.Count; k++) {
            float llength = lyricMeasure[k].length;
            string lid = lyricMeasure[k].lyric;
            if ((lstart >= rstart) && (lstart <= rend)) {
              // An empty lyric adds its length to the last word kept in this row rather than
              // making an empty word.
              if ((lid == null) || lid == string.Empty) {
                if (lyricRow.Count > 0) {
                  LyricWord tl = lyricRow[lyricRow.Count - 1]; // get last
                  if (tl.lyric != null) {
                    tl.length += llength;
                  }
                }
              } else {
                lyricRow.Add(new LyricWord(lid, lstart, llength));
              }
            }
            lstart += llength;
            if (lstart > rend) {
              break;
            }
          }
          // handle measure with no lyrics
          if (lyricMeasure.Count == 0) {
            lstart += 1;
          }

          if (lstart > rend) {
            break;
          }
        }

        row.lyrics = lyricRow;
        row.chords = chordRow;

        string lyricString = string.Empty;
        int llen = lyricRow.Count;
        if (llen > 0) {
          // Rests written as "·" render as spaces: 6 for the first word, and 7 later because later
          // words also carry one joining space.
          if (lyricRow[0].lyric == "·") {
            lyricString += "      "; // 6 spaces for rests
          } else {
            lyricString += lyricRow[0].lyric;
          }
        }

        for (int j = 1; j < llen; j++) {
          if (lyricRow[j].lyric == "·") {
            lyricString += "       "; // 7 spaces for rests
          } else {
            lyricString = lyricString + " " + lyricRow[j].lyric;
          }
        }
        row.lyricsString = lyricString;
        row.lyricsStringLimited = string.Empty;
        newRows.Add(row);

        rstart = rend;
      }
    }

    songRows = newRows;
    // Rows now follow lyric lines, and the cleared flag lets createLimitedLyrics fill the new
    // rows.
    rowsPerLyricLine = true;
    limitedLyricsCreated = false;
  }

  private int findPopular(List<int> arr) {
    // Returns the most frequent value, or 0 for a null or empty list; it sorts the caller's list
    // in place.
    if (arr == null || arr.Count == 0) {
      return 0;
    }

    arr.Sort();

    int maxValue = arr[0];
    int maxCount = 1;

    int popVal = arr[0];
    int popCount = 1;

    int arrLength = arr.Count;
    for (int i = 1; i < arrLength; i++) {
      if (arr[i] == maxValue) {
        maxCount++;
      } else {
        // The strict comparison keeps the earlier, smaller value on a tie: 4, 3, 4, 3 sorts to 3,
        // 3, 4, 4 and returns 3.
        if (maxCount > popCount) {
          popVal = arr[i - 1];
          popCount = maxCount;
        }
        maxValue = arr[i];
        maxCount = 1;
      }
    }

    // The last run is checked here because the loop only compares a run when a new value starts:
    // 3, 4, 4, 4 returns 4.
    return (maxCount > popCount) ? arr[arrLength - 1] : popVal;
  }

  private int calcPercReso() {
    List<int> arr = new List<int>();
    // Resolution is the most common clap row length; when that comes out as 0 (no rows, or mostly
    // empty rows), the current _percReso is kept.
    foreach (List<string> clArr in claps) {
      arr.Add(clArr.Count);
    }

    int maxOcc = findPopular(arr);
    if (maxOcc == 0) {
      maxOcc = _percReso;
    }
    return maxOcc;
  }

  private void createLimitedLyrics() {
    if (limitedLyricsCreated) {
      return;
    }

    // The count of non-space characters is not reset per row, so the 150 limit covers the whole
    // song: from the 151st character on, every letter becomes "–" while spaces stay put to keep
    // the layout.
    int length = 0;
    foreach (SongRow iSR in songRows) {
      string limitedLyrics = string.Empty;
      // Only rows whose limited string is still empty are filled; the flag at the end stops repeat
      // passes until createSongRows clears it.
      if ((iSR.lyricsString.Length > 0) && (iSR.lyricsStringLimited.Length <= 0)) {
        for (int i = 0; i < iSR.lyricsString.Length; i++) {
          char[] lyrArr = iSR.lyricsString.ToCharArray();
          if (lyrArr[i] != ' ') {
            length++;
            if (length > 150) {
              limitedLyrics += "–";
            } else {
              limitedLyrics += iSR.lyricsString.Substring(i, 1);
            }
          } else {
            limitedLyrics += " ";
          }
        }
        iSR.lyricsStringLimited = limitedLyrics;
      }
    }

    limitedLyricsCreated = true;
  }

  private List<List<Chord>> createStrums() {
    List<List<Chord>> allStrums = new List<List<Chord>>();

    for (int i = 0; i < chords.Count; i++) {
      List<Chord> chordMeasure = chords[i];
      List<Chord> strumMeasure = new List<Chord>();
      // An empty measure gets a single null stroke, so strums keeps one entry per chord measure.
      if (chordMeasure.Count == 0) {
        strumMeasure.Add(null);
      } else if (chordMeasure.Count == 1) {
        Chord chord = chordMeasure[0];
        // A measure with one chord gets a single stroke lasting the whole measure, whatever the
        // pattern.
        Chord newChord = new Chord(chord.id, 1, Chord.StrumDirection.Down);
        strumMeasure.Add(newChord);
      } else {
        if (strumPattern == null) {
          foreach (Chord chord in chordMeasure) {
            Chord newChord = new Chord(chord.id, chord.length, Chord.StrumDirection.Down);
            strumMeasure.Add(newChord);
          }
        } else {
          // Each character of strokes takes an equal share of the measure; the character decides
          // the stroke: '.' lengthens the previous stroke, 'u' strums up, and anything else strums
          // down.
          float strokeBeatDuration = 1.0f / strumPattern.strokes.Length;

          Chord chord = chordMeasure[0];
          float currLength = chord.length;
          Chord lastChord = null;
          int currChordIndex = 0;
          float elapsedBeatsChords = 0;
          // starting at an epsilon to deal with beat inequalities
          float elapsedBeatsStrokes = .001f;

          for (int j = 0; j < strumPattern.strokes.Length; j++) {

            // Switches to the next chord once the stroke time passes the current chord's end.
            // Example: strokes "d.du" with two chords of 0.5 puts strokes at 0.001 and 0.501 on
            // chords 1 and 2, so the epsilon places a stroke exactly on a boundary on the later
            // chord.
            if (elapsedBeatsStrokes > elapsedBeatsChords + currLength) {
              currChordIndex++;
              // this is used for pickup measures
              if (chordMeasure.Count > currChordIndex) {
                elapsedBeatsChords += currLength;
                chord = chordMeasure[currChordIndex];
                currLength = chord.length;
              }
            }
            char[] arr = strumPattern.strokes.ToCharArray();
            if (arr[j] == '.') {
              if (lastChord != null) {
                // A '.' before any stroke has nothing to lengthen and is dropped.
                lastChord.length += strokeBeatDuration;
              }
            } else {

              Chord newChord = new Chord(chord.id, strokeBeatDuration, Chord.StrumDirection.Down);
              newChord.strum = arr[j] == 'u' ? Chord.StrumDirection.Up : Chord.StrumDirection.Down;
              char[] volArr = strumPattern.strokeVolumes.ToCharArray();
              // The character code minus 48 gives the digit, so '0' gives volume 0.75 and '9'
              // gives 0.75 + 1 = 1.75.
              float relVol = ((int)volArr[j] - 48) / (float)9.0; // strokeVolume ranging from 0-9
              newChord.volume = 0.75f + relVol;
              lastChord = newChord;
              strumMeasure.Add(newChord);
            }

            elapsedBeatsStrokes += strokeBeatDuration;
          }
        }
      }

      allStrums.Add(strumMeasure);
    }
    return allStrums;
  }
  #endregion
}
