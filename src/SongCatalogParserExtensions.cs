/*
 * Fills a Song from its full song XML and parses the text notations embedded in it.
 * AssignMellevelXml reads metadata, tempo, time signature, mixer presets, strum, percussion,
 * melody, chords and lyrics, then calls Song.Setup. ParseSongMetadata reads only metadata and
 * chords to build a song's chord list. The private parsers share one convention: measures end with
 * a comma (a backslash for lyrics) and events inside a measure are separated by spaces, each
 * taking an equal share of the measure. An underscore extends the preceding event. Chords and
 * melody pitches go through the song's translator when it has one.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;

public static class SongCatalogParserExtensions
{
    private static Dictionary<string, int> aff;
    /// <summary>
    /// Amount in measures subtracted from every lyric line-break time, so each break lands just
    /// before the position it is computed for.
    /// </summary>
    private const float BREAK_OFFSET_HACK = 0.005f; 

    /// <summary>
    /// Stores the raw XML on the song, then walks the children of each song element and handles
    /// them by name in document order. Most cases first move onto the element's text node before
    /// reading. Fields absent from the XML keep their previous values on the song.
    /// </summary>
    public static void AssignMellevelXml(this Song song, string xml)
    {
        song.xml = xml;
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreWhitespace = true;
        using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings)) {
            while (reader.ReadToFollowing("song")) {
                XmlReader innerReader = reader.ReadSubtree();
                while (innerReader.Read()) {
                    if (innerReader.IsStartElement()) {
                        switch (innerReader.Name) {
                            case "metadata": {
                                    // Moves into metadata. The next three child elements are read
                                    // as artist, title and songId strictly in that order, whatever
                                    // their element names.
                                    innerReader.Read();
                                    song.artist = innerReader.ReadElementContentAsString();
                                    song.title = innerReader.ReadElementContentAsString();
                                    song.songId = innerReader.ReadElementContentAsString();
                                    break;
                                }
                            case "starttime": {
                                    innerReader.Read();
                                    break;
                                }
                            case "tempos": {
                                    float bpm = 0;
                                    uint beats = 0;
                                    // The nested reader covers only the tempos element. If several
                                    // tempo entries exist, the last bpm and beats read win, and
                                    // missing values stay 0.
                                    using (XmlReader tempoReader = reader.ReadSubtree()) {
                                        tempoReader.ReadToFollowing("tempo");
                                        while (tempoReader.Read()) {
                                            if (tempoReader.IsStartElement()) {
                                                switch (tempoReader.Name) {
                                                    case "bpm": {
                                                            tempoReader.Read();
                                                            // InvariantCulture makes a value such as 92.5 parse
                                                            // the same on devices whose locale uses a decimal
                                                            // comma.
                                                            bpm = float.Parse(tempoReader.Value, CultureInfo.InvariantCulture);
                                                            break;
                                                        }
                                                    case "beats": {
                                                            tempoReader.Read();
                                                            beats = uint.Parse(tempoReader.Value);
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                    song.tempo = new Tempo(bpm, beats);
                                    break;
                                }
                            case "timesignatures": {
                                    // The numerator defaults to 4 when no ts element is present,
                                    // and beats becomes the song length.
                                    int ts = 4;
                                    int beats = 0;
                                    using (XmlReader tsReader = reader.ReadSubtree()) {
                                        tsReader.ReadToFollowing("timesignature");
                                        while (tsReader.Read()) {
                                            if (tsReader.IsStartElement()) {
                                                switch (tsReader.Name) {
                                                    case "ts": {
                                                            tsReader.Read();
                                                            ts = int.Parse(tsReader.Value);
                                                            break;
                                                        }
                                                    case "beats": {
                                                            tsReader.Read();
                                                            beats = int.Parse(tsReader.Value);
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                    }
                                    // The denominator is always 4; only the numerator comes from
                                    // the XML.
                                    song.timeSignature = new TimeSignature(ts, 4);
                                    song.length = beats;
                                    break;
                                }
                            case "samplepack":
                                innerReader.Read();
                                song.combo = reader.Value;
                                break;
                            case "mixer": {
                                song.mixerPresets = new List<Song.Automation>();
                                // Each preset element inside the mixer adds one automation step.
                                // Its bar attribute is a fractional position parsed with the
                                // invariant culture, and its name attribute is the preset name.
                                using (XmlReader mixerReader = reader.ReadSubtree()) {
                                    mixerReader.ReadToFollowing("automation");
                                    while (mixerReader.Read()) {
                                        if (mixerReader.Name == "preset") {
                                            float bar = float.Parse(mixerReader.GetAttribute("bar"), CultureInfo.InvariantCulture);
                                            string name = mixerReader.GetAttribute("name");
                                            song.mixerPresets.Add(new Song.Automation() { bar = bar, value = name });
                                        }
                                    }
                                }
                                break;
                            }
                            case "strumid":
                                innerReader.Read();
                                // A strum already assigned, for example by the catalog's strum
                                // override, takes precedence over the one in the song XML.
                                if (song.strumPattern == null) {
                                    song.originalStrumID = reader.Value;
                                    song.strumPattern = StrumCollection.Instance.getStrumByID(song.originalStrumID);
                                }
                                break;
                            case "claps":
                                innerReader.Read();
                                string clapText = innerReader.Value;
                                // Each percussion part is stored as a list of measures, each a
                                // list of tokens, as produced by parsePercs.
                                song.claps = parsePercs(clapText);
                                break;
                            case "bass":
                                innerReader.Read();
                                string kickText = innerReader.Value;
                                song.kicks = parsePercs(kickText);
                                break;
                            case "hihats":
                                innerReader.Read();
                                string hihatText = innerReader.Value;
                                song.hihats = parsePercs(hihatText);
                                break;
                            case "snares":
                                innerReader.Read();
                                string snareText = innerReader.Value;
                                song.snares = parsePercs(snareText);
                                break;
                            case "melody":
                                innerReader.Read();
                                string melodyText = innerReader.Value;
                                parseMelody(melodyText, song);
                                break;
                            case "chords":
                                innerReader.Read();
                                string chordText = innerReader.Value;
                                parseChords(chordText, song);
                                break;
                            case "lyrics":
                                innerReader.Read();
                                string lyricsText = innerReader.Value;
                                parseLyrics(lyricsText, song);
                                break;
                        }
                    }
                }
            }
        }
        // Setup runs only after every element has been read, so it sees all the parsed fields
        // together.
        song.Setup();
    }

    /// <summary>
    /// Reads only metadata and chords. The chord grid is parsed to collect the chords actually
    /// used, and chordNames is rebuilt from that collection. The chord level is recomputed from the
    /// same used chords.
    /// </summary>
    public static Song ParseSongMetadata(string xml)
    {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.IgnoreWhitespace = true;
        Song song = new Song();

        using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings)) {
            while (reader.ReadToFollowing("song")) {
                XmlReader innerReader = reader.ReadSubtree();
                while (innerReader.Read()) {
                    if (innerReader.IsStartElement()) {
                        switch (innerReader.Name) {
                            case "metadata":
                                innerReader.Read();
                                song.artist = innerReader.ReadElementContentAsString();
                                song.title = innerReader.ReadElementContentAsString();
                                song.songId = innerReader.ReadElementContentAsString();
                                break;
                            case "chords":
                            {
                                innerReader.Read();
                                string chordText = innerReader.Value;
                                parseChords(chordText, song);
                                var chordSet = song.usedChords();
                                song.chordNames = new List<string>();
                                foreach (var chordName in chordSet)
                                {
                                    song.chordNames.Add(chordName);
                                    // Any chord that is not a basic chord makes the song use the advanced chords display.
                                    if (song.chordLevel != ChordLevel.Advanced && !ChordService.IsBasicChord(chordName))
                                    {
                                        song.chordLevel = ChordLevel.Advanced;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        return song;
    }

    /// <summary>
    /// Removes newlines and splits on commas. The loop stops before the last piece, so text after
    /// the final comma is discarded and every measure must end with a comma. Each measure is
    /// trimmed and split on single spaces: a b, c d, gives [[a, b], [c, d]], while a double space
    /// yields an empty token.
    /// </summary>
    private static List<List<string>> parsePercs(string str)
    {
        var break_chars = new string[] {","};
        var percs = new List<List<string>>();
        str = str.Replace("\n", string.Empty);
        var measures = str.Split(break_chars, System.StringSplitOptions.None);
        for (int i = 0; i <= measures.Length - 2; ++i) {
            var measure = new List<string>();
            var notes = measures[i].Trim().Split(new string[] {" "}, System.StringSplitOptions.None );
            for (int j = 0; j < notes.Length; ++j) {
                measure.Add(notes[j]);
            }
            percs.Add(measure);
        }
        return percs;
    }

    /// <summary>
    /// Each backslash ends one lyric line, which is one measure; text after the last backslash is
    /// ignored. A line that is only a pipe adds an empty line and a break at that measure's start.
    /// After the loop, one more break is added at the end of the last measure.
    /// </summary>
    private static void parseLyrics(string str, Song song)
    {
        List<List<LyricWord>> lyrics = new List<List<LyricWord>>(100);
        List<float> breakList = new List<float>();
        int measure = 0;
        int index = 0;
        while (index < str.Length)
        {
            string lyricLine = null;
            int nextindex = str.IndexOf("\\", index);
            if (nextindex != -1)
            {
                lyricLine = str.Substring(index, nextindex - index);
                lyricLine = lyricLine.Replace("\n", string.Empty);
                // Applies when the pipe is not already first: it is moved to the front only if
                // everything before it is whitespace, so a pipe-only line is recognised below.
                int d = lyricLine.IndexOf("|");
                if (d > 0 && lyricLine.Substring(0, d).Trim().Length == 0)
                {
                    lyricLine = lyricLine.Substring(d);
                }

                if (lyricLine == null)
                {
                    lyrics.Add(new List<LyricWord>());
                }
                else if (lyricLine == "|")
                {
                    lyrics.Add(new List<LyricWord>());
                    breakList.Add(measure - BREAK_OFFSET_HACK);
                }
                else
                {
                    // The measure index is passed so the helper can place breaks at absolute
                    // positions in the song.
                    List<LyricWord> line = lyricsParts(ref lyricLine, ref breakList, ref measure);
                    lyrics.Add(line);
                }

                measure++;
                index = nextindex + 1;
            }
            else
            {
                break;
            }
        }
        breakList.Add(measure - BREAK_OFFSET_HACK);
        song.lyrics = lyrics;
        song.lyricLineBreaks = breakList;
    }

    /// <summary>
    /// Gives each word a start and length as fractions of the measure, proportional to
    /// relativeLength. For example, hel lo__ has weights 1 and 3 (total 4), so hel starts at 0 with
    /// length 0.25 and lo at 0.25 with length 0.75. A pipe at the start of a word then adds a break
    /// at the end of the previous word, offset by the measure index. A pipe before the first word
    /// breaks at the measure start.
    /// </summary>
    private static List<LyricWord> lyricsParts(ref string lyricLine, ref List<float> breakList, ref int measure)
    {
        List<LyricWord> results = new List<LyricWord>();
        lyricLine = lyricLine.Replace("\n", string.Empty);
        // Remove pipes from lyrics
        var line = lyricLine.Replace("|", string.Empty);

        int index = 0;
        int totalLength = 0;

        // Only one leading space is dropped, so the word split does not begin with an empty word.
        if (line.Length > 0 && line[0] == ' ')
        {
            line = line.Substring(1);
        }

        // Split up the lyric into individual words
        while (index < line.Length)
        {
            string word = null;
            LyricWord lyricWord = null;
            int nextindex = line.IndexOf(" ", index);
            if (nextindex != -1)
            {
                word = line.Substring(index, nextindex - index);
                lyricWord = parseSingleWord(ref word);
                results.Add(lyricWord);

                totalLength += lyricWord.relativeLength;
                index = nextindex + 1;
            }
            else
            {
                if (index < line.Length)
                {
                    word = line.Substring(index, line.Length - index);
                    lyricWord = parseSingleWord(ref word);
                    results.Add(lyricWord);
                    totalLength += lyricWord.relativeLength;
                }
                break;
            }
        }

        float start = 0;
        for (int i = 0; i < results.Count; ++i)
        {
            LyricWord word = results[i];
            word.start = start;

            // Every word weighs at least 1, so totalLength is nonzero whenever this loop runs.
            float len = (float)word.relativeLength / totalLength;
            word.length = len;

            start += len;
        }

        index = 0;
        int numWord = 0;

        // Scans the original line, pipes included, one space-separated token at a time. numWord
        // counts tokens so that results[numWord - 1] is the word before a pipe token. For example,
        // hel |lo__ in measure 2 finds the pipe in the second token and adds a break at 2 + 0.25 -
        // 0.005 = 2.245.
        while (index < lyricLine.Length)
        {
            var checkChar = lyricLine.Substring(index, 1);
            if (checkChar == "|")
            {
                if (numWord == 0)
                {
                    breakList.Add(measure - BREAK_OFFSET_HACK);
                }
                else
                {
                    LyricWord lastWord = results[numWord - 1];
                    float timingForBreak = lastWord.start + lastWord.length + measure - BREAK_OFFSET_HACK;
                    breakList.Add(timingForBreak);
                }
            }
            numWord++;
            int nextindex = lyricLine.IndexOf(" ", index);
            if (nextindex != -1)
            {
                index = nextindex + 1;
            }
            else
            {
                break;
            }
        }

        return results;
    }

    /// <summary>
    /// Underscores are removed from the displayed text. With one underscore the weight is 1; with
    /// two or more, it is 1 plus the number of characters from the first underscore to the end. For
    /// example, lo__ has its first underscore at index 2 and length 4, giving 1 + 4 - 2 = 3.
    /// </summary>
    private static LyricWord parseSingleWord(ref string word)
    {
        string actualWord = word.Replace("_", string.Empty);
        LyricWord lyricWord = new LyricWord(actualWord);
        int first_ = word.IndexOf("_", 0);
        if (first_ != -1)
        {
            int second_ = word.IndexOf("_", first_ + 1);
            if (second_ == -1)
            {
                lyricWord.relativeLength = 1;
            }
            else
            {
                lyricWord.relativeLength = 1 + word.Length - first_;
            }
        }
        else
        {
            lyricWord.relativeLength = 1;
        }
        return lyricWord;
    }

    /// <summary>
    /// Builds song.chords as one list per comma-terminated measure; text after the last comma is
    /// ignored. Chords in a measure are space-separated, each takes 1/n of it and is strummed down.
    /// An underscore extends the previous chord in the same measure or, at a measure's start, the
    /// last chord of an earlier measure, which stays in that earlier list. For example, C G,_ F,
    /// gives [[C 0.5, G 1.0], [F 0.5]].
    /// </summary>
    private static void parseChords(string str, Song song)
    {
        List<List<Chord>> chords = new List<List<Chord>>();

        int index = 0;
        Chord prev = null;
        while (index < str.Length)
        {
            int nextindex = str.IndexOf(",", index);
            if (nextindex != -1)
            {
                string measureChords = str.Substring(index, nextindex - index);
                // Both line-ending styles are removed so that newlines inside a measure do not end
                // up in chord names.
                measureChords = measureChords.Replace("\r\n", string.Empty);
                measureChords = measureChords.Replace("\n", string.Empty);

                List<Chord> mChords = new List<Chord>();
                if (measureChords == null || measureChords == string.Empty)
                {
                    chords.Add(mChords);
                    index = nextindex + 1;
                    continue;
                }
                string[] singleMeasureChords = measureChords.Split(new string[] { " " }, System.StringSplitOptions.None );
                // With the strum-1-1 pattern only the first chord token of a measure is kept, so
                // it fills the whole measure.
                if (singleMeasureChords.Length > 1 && song.strumPattern != null && song.strumPattern.ID == "strum-1-1")
                    singleMeasureChords = new string[]{ singleMeasureChords[0]};
                
                // A lone underscore before any chord has nothing to extend and yields an empty
                // measure.
                if (prev == null && singleMeasureChords.Length == 1 && singleMeasureChords[0] == "_")
                {
                    chords.Add(mChords);
                    index = nextindex + 1;
                    continue;
                }

                for (int i = 0; i < singleMeasureChords.Length; ++i)
                {
                    string singleChord = singleMeasureChords[i];
                    Chord chord;
                    if (singleChord == "_" && mChords.Count > 0)
                    {
                        chord = mChords[mChords.Count - 1];
                        chord.length += 1.0f / singleMeasureChords.Length;
                    }
                    else if (singleChord == "_")
                    {
                        chord = prev;
                        if (chord != null)
                            chord.length += 1.0f / singleMeasureChords.Length;
                    }
                    else
                    {
                        chord = new Chord((song.translator != null) ? song.translator.TranslateChord(singleChord) : singleChord,
                                            1.0f / singleMeasureChords.Length, Chord.StrumDirection.Down);
                        mChords.Add(chord);
                        prev = chord;
                    }

                }
                chords.Add(mChords);
                index = nextindex + 1;
            }
            else
            {
                break;
            }
        }

        song.chords = chords;
    }

    /// <summary>
    /// Builds song.melody as one list per comma-terminated measure, where n space-separated tokens
    /// each take 1/n. z is a rest (pitch -1, velocity 0) and an integer is a note with velocity 1.
    /// An underscore lengthens the previous note, possibly one from an earlier measure, and stores
    /// null in its own slot. For example, 60 _ z 62, gives [note 60 length 0.5, null, rest 0.25,
    /// note 62 0.25]. maxPitch and minPitch track the untranslated pitches.
    /// </summary>
    private static void parseMelody(string str, Song song)
    {
        List<List<MelodyNote>> notes = new List<List<MelodyNote>>();

        int index = 0;
        MelodyNote previous = null;

        while (index < str.Length)
        {
            int nextindex = str.IndexOf(",", index);
            if (nextindex != -1)
            {
                string melodyLine = str.Substring(index, nextindex - index);
                melodyLine = melodyLine.Replace("\n", string.Empty);
                List<MelodyNote> line = new List<MelodyNote>();

                string[] melody = melodyLine.Split(new string[] { " " }, System.StringSplitOptions.None );
                var noteCount = melody.Length;
                if (noteCount == 0)
                {
                    previous = null;
                    notes.Add(line);
                    index = nextindex + 1;
                    continue;
                }

                float len = 1.0f / (noteCount);
                foreach (var r in melody)
                {
                    if (r.StartsWith("z"))
                    {
                        previous = new MelodyNote(-1, 0.0f, len);
                        line.Add(previous);
                    }
                    else if (r.StartsWith("_"))
                    {
                        if (previous != null)
                            previous.addLength(len);
                        line.Add(null);
                    }
                    else
                    {
                        int pitch;
                        if (int.TryParse(r, out pitch))
                        {
                            var vel = 1.0f;
                            previous = new MelodyNote((song.translator != null) ? song.translator.TranslatePitch(pitch) : pitch, vel, len);
                            if (pitch > song.maxPitch)
                            {
                                song.maxPitch = pitch;
                            }

                            // Pitches of 0 or below are never taken as the minimum.
                            if (pitch < song.minPitch && pitch > 0)
                            {
                                song.minPitch = pitch;
                            }
                        }
                        else
                        {
                            // A token that does not parse as an integer becomes a rest filling its
                            // slot.
                            previous = new MelodyNote(-1, 0.0f, len);
                        }
                        line.Add(previous);
                    }
                }

                notes.Add(line);
                index = nextindex + 1;
            }
            else
            {
                break;
            }
        }
        song.melody = notes;
    }
}
