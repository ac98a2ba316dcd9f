/*
 * Reads a partwise MusicXML document into a Score: the parts with their instruments, and for each
 * measure its attributes, tempo, strum and its notes, backups, forwards and chord symbols in
 * order. The document type declaration is ignored, so nothing is fetched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MusicXml
{
    using MusicXml.Domain;

    public static class MusicXmlReader
    {
        private const string StrumPrefix = "strum-";

        private static readonly Dictionary<string, string> KindToName = new Dictionary<string, string>
        {
            { "major", "" }, { "minor", "m" }, { "augmented", "aug" }, { "diminished", "dim" },
            { "dominant", "7" }, { "major-seventh", "maj7" }, { "minor-seventh", "m7" },
            { "diminished-seventh", "dim7" }, { "half-diminished", "m7b5" }, { "major-sixth", "6" },
            { "minor-sixth", "m6" }, { "dominant-ninth", "9" }, { "suspended-second", "sus2" },
            { "suspended-fourth", "sus4" }, { "power", "5" }
        };

        public static Score GetScoreFromXml(string xml)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XElement root;
            using (var reader = XmlReader.Create(new StringReader(xml), settings))
            {
                root = XDocument.Load(reader).Root;
            }

            var score = new Score();
            score.MovementTitle = Text(root.Element("movement-title")) ?? Text(root.Element("work")?.Element("work-title")) ?? string.Empty;
            score.Identification = GetIdentification(root.Element("identification"));

            var partList = root.Element("part-list");
            foreach (var partElement in root.Elements("part"))
            {
                string id = (string)partElement.Attribute("id") ?? string.Empty;
                var scorePart = partList?.Elements("score-part").FirstOrDefault(p => (string)p.Attribute("id") == id);
                var part = new Part { Id = id, Name = Text(scorePart?.Element("part-name")) ?? string.Empty };
                if (scorePart != null)
                {
                    part.Instruments.AddRange(scorePart.Elements("score-instrument").Select(i => GetInstrument(i, scorePart)));
                }
                string instrumentId = part.Instruments.Count == 1 ? part.Instruments[0].Id : string.Empty;
                part.Measures.AddRange(partElement.Elements("measure").Select(m => GetMeasure(m, instrumentId)));
                score.Parts.Add(part);
            }
            return score;
        }

        private static Identification GetIdentification(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            var identification = new Identification
            {
                Composer = Text(element.Elements("creator").FirstOrDefault(c => (string)c.Attribute("type") == "composer")) ?? string.Empty,
                Rights = Text(element.Element("rights")) ?? string.Empty
            };
            var encoding = element.Element("encoding");
            if (encoding != null)
            {
                DateTime date;
                identification.Encoding = new Domain.Encoding
                {
                    Software = Text(encoding.Element("software")) ?? string.Empty,
                    Description = Text(encoding.Element("encoding-description")) ?? string.Empty,
                    EncodingDate = DateTime.TryParse(Text(encoding.Element("encoding-date")), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : new DateTime()
                };
            }
            return identification;
        }

        /// <summary>
        /// The instrument with the playback settings of its midi-instrument; Key is the unpitched
        /// sound (a drum) it plays.
        /// </summary>
        private static Instrument GetInstrument(XElement element, XElement scorePart)
        {
            var instrument = new Instrument
            {
                Id = (string)element.Attribute("id") ?? string.Empty,
                Name = Text(element.Element("instrument-name")) ?? string.Empty
            };
            var midi = scorePart.Elements("midi-instrument").FirstOrDefault(m => (string)m.Attribute("id") == instrument.Id);
            if (midi != null)
            {
                instrument.Channel = Int(midi.Element("midi-channel"), instrument.Channel);
                instrument.Program = Int(midi.Element("midi-program"), instrument.Program);
                instrument.Key = Int(midi.Element("midi-unpitched"), instrument.Key);
                // MusicXML volume is a percentage and pan an angle from -90 to 90 degrees.
                instrument.Volume = Float(midi.Element("volume"), instrument.Volume * 100) / 100;
                instrument.Pan = Float(midi.Element("pan"), instrument.Pan * 90) / 90;
            }
            return instrument;
        }

        private static Measure GetMeasure(XElement element, string instrumentId)
        {
            var measure = new Measure();
            decimal width;
            if (decimal.TryParse((string)element.Attribute("width"), NumberStyles.Number, CultureInfo.InvariantCulture, out width))
            {
                measure.Width = width;
            }

            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "attributes":
                        measure.Attributes = GetAttributes(child, measure.Attributes);
                        break;
                    case "note":
                        measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Note, Element = GetNote(child, instrumentId) });
                        break;
                    case "backup":
                        measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Backup, Element = new Backup { Duration = Int(child.Element("duration"), 0) } });
                        break;
                    case "forward":
                        measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Forward, Element = new Forward { Duration = Int(child.Element("duration"), 0) } });
                        break;
                    case "harmony":
                        measure.MeasureElements.Add(new MeasureElement { Type = MeasureElementType.Harmony, Element = GetHarmony(child) });
                        break;
                    case "direction":
                        // A words direction "strum-8-1" sets the measure's strum to "8-1".
                        string words = child.Descendants("words").Select(w => w.Value.Trim()).FirstOrDefault(w => w.StartsWith(StrumPrefix));
                        if (words != null)
                        {
                            measure.Strum = words.Substring(StrumPrefix.Length);
                        }
                        break;
                }
            }

            var tempo = element.Descendants("sound").Select(s => (string)s.Attribute("tempo")).FirstOrDefault(t => t != null);
            if (tempo != null)
            {
                measure.Tempo = (int)Math.Round(double.Parse(tempo, CultureInfo.InvariantCulture));
            }
            return measure;
        }

        private static MeasureAttributes GetAttributes(XElement element, MeasureAttributes attributes)
        {
            attributes = attributes ?? new MeasureAttributes();
            attributes.Divisions = Int(element.Element("divisions"), attributes.Divisions);

            var key = element.Element("key");
            if (key != null)
            {
                attributes.Key = new Key { Fifths = Int(key.Element("fifths"), 0), Mode = Text(key.Element("mode")) ?? string.Empty };
            }

            var time = element.Element("time");
            if (time != null)
            {
                attributes.Time = new Time
                {
                    Beats = Int(time.Element("beats"), 4),
                    Type = Int(time.Element("beat-type"), 4),
                    Symbol = GetTimeSymbol((string)time.Attribute("symbol"))
                };
            }

            var clef = element.Element("clef");
            if (clef != null)
            {
                attributes.Clef = new Clef { Sign = Text(clef.Element("sign")) ?? string.Empty, Line = Int(clef.Element("line"), 0) };
            }
            return attributes;
        }

        private static TimeSymbol GetTimeSymbol(string symbol)
        {
            switch (symbol)
            {
                case "common": return TimeSymbol.Common;
                case "cut": return TimeSymbol.Cut;
                case "single-number": return TimeSymbol.SingleNumber;
                case "note": return TimeSymbol.Note;
                case "dotted-note": return TimeSymbol.DottedNote;
                default: return TimeSymbol.Normal;
            }
        }

        /// <summary>
        /// A note names no instrument when its part has only one: it is played by that one.
        /// </summary>
        private static Note GetNote(XElement element, string instrumentId)
        {
            var note = new Note
            {
                Duration = Int(element.Element("duration"), 0),
                IsRest = element.Element("rest") != null,
                IsChordTone = element.Element("chord") != null,
                Instrument = (string)element.Element("instrument")?.Attribute("id") ?? instrumentId
            };

            var pitch = element.Element("pitch");
            var unpitched = element.Element("unpitched");
            if (pitch != null)
            {
                note.Pitch = GetPitch(pitch, "step", "octave");
                note.Pitch.Alter = (int)Math.Round(Float(pitch.Element("alter"), 0));
            }
            else if (unpitched != null)
            {
                note.Pitch = GetPitch(unpitched, "display-step", "display-octave");
            }

            var ties = element.Elements("tie").Select(t => (string)t.Attribute("type")).ToList();
            bool start = ties.Contains("start"), stop = ties.Contains("stop");
            note.Tie = start && stop ? Note.TieType.Continue : start ? Note.TieType.Start : stop ? Note.TieType.Stop : Note.TieType.None;

            var lyric = element.Element("lyric");
            if (lyric != null)
            {
                note.Lyric.Text = string.Concat(lyric.Elements("text").Select(t => t.Value));
                note.Lyric.Syllabic = GetSyllabic(Text(lyric.Element("syllabic")));
            }
            return note;
        }

        private static Domain.Pitch GetPitch(XElement element, string step, string octave)
        {
            string stepText = Text(element.Element(step));
            return new Domain.Pitch { Step = string.IsNullOrEmpty(stepText) ? '\0' : stepText[0], Octave = Int(element.Element(octave), 0) };
        }

        private static Syllabic GetSyllabic(string syllabic)
        {
            switch (syllabic)
            {
                case "single": return Syllabic.Single;
                case "begin": return Syllabic.Begin;
                case "middle": return Syllabic.Middle;
                case "end": return Syllabic.End;
                default: return Syllabic.None;
            }
        }

        /// <summary>
        /// The chord symbol: the root with its alteration, and as name the kind's text, or the
        /// usual symbol of the kind when the text is missing, followed by "/bass" if there is one.
        /// </summary>
        private static Harmony GetHarmony(XElement element)
        {
            var harmony = new Harmony();
            var root = element.Element("root");
            harmony.Root = root == null ? string.Empty : Text(root.Element("root-step")) + Alteration(root.Element("root-alter"));

            var kind = element.Element("kind");
            harmony.Kind = Text(kind) ?? string.Empty;
            string name;
            harmony.Name = (string)kind?.Attribute("text") ?? (KindToName.TryGetValue(harmony.Kind, out name) ? name : string.Empty);
            var bass = element.Element("bass");
            if (bass != null)
            {
                harmony.Name += "/" + Text(bass.Element("bass-step")) + Alteration(bass.Element("bass-alter"));
            }

            var offset = element.Element("offset");
            if (offset != null)
            {
                harmony.Offset = new Holder<int>(Int(offset, 0));
            }

            var frame = element.Element("frame");
            if (frame != null)
            {
                harmony.Frame.StringCount = Int(frame.Element("frame-strings"), 0);
                harmony.Frame.FretCount = Int(frame.Element("frame-frets"), 0);
                foreach (var frameNote in frame.Elements("frame-note"))
                {
                    harmony.Frame.Notes.Add(new Harmony.ChordFrame.Note
                    {
                        String = Int(frameNote.Element("string"), 0),
                        Fret = Int(frameNote.Element("fret"), 0),
                        Fingering = Int(frameNote.Element("fingering"), 0)
                    });
                }
            }
            return harmony;
        }

        private static string Alteration(XElement alter)
        {
            int semitones = (int)Math.Round(Float(alter, 0));
            return semitones > 0 ? new string('#', semitones) : new string('b', -semitones);
        }

        private static string Text(XElement element)
        {
            return element?.Value.Trim();
        }

        private static int Int(XElement element, int fallback)
        {
            int value;
            return int.TryParse(Text(element), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static float Float(XElement element, float fallback)
        {
            float value;
            return float.TryParse(Text(element), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }
}
