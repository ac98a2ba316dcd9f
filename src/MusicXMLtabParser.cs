using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

// Reads finger-picking tabs from a MusicXML file of the streaming assets: each pattern is a part
// named by its pluck id, read note by note with its string, fret, fingering and duration.
public class MusicXMLtabParser : MonoBehaviour
{
	public int beat = 4;
	public int beatType = 4;
	public bool atMeasuresEnd = true;

	private XElement score;
	private List<XElement> notes = new List<XElement>();
	private int noteIndex;
	private int divisions = 1;
	private string chordName = string.Empty;

	public void InitializeReader(string path)
	{
		var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
		using (var reader = XmlReader.Create(Path.Combine(Application.streamingAssetsPath, path), settings)) {
			score = XDocument.Load(reader).Root;
		}
	}

	// Takes the time signature, divisions and chord of the pattern's first measure and puts the
	// reader before its first note.
	public void ReadUntilFirstBar(string pluck)
	{
		var scorePart = score.Element("part-list").Elements("score-part")
			.FirstOrDefault(p => (string)p.Attribute("id") == pluck || (string)p.Element("part-name") == pluck);
		var part = scorePart == null ? null : score.Elements("part").FirstOrDefault(p => (string)p.Attribute("id") == (string)scorePart.Attribute("id"));
		notes = part == null ? new List<XElement>() : part.Descendants("note").Where(n => n.Element("rest") == null).ToList();
		noteIndex = -1;
		atMeasuresEnd = notes.Count == 0;

		var firstMeasure = part == null ? null : part.Element("measure");
		var attributes = firstMeasure == null ? null : firstMeasure.Element("attributes");
		if (attributes != null) {
			divisions = (int?)attributes.Element("divisions") ?? divisions;
			var time = attributes.Element("time");
			if (time != null) {
				beat = (int?)time.Element("beats") ?? beat;
				beatType = (int?)time.Element("beat-type") ?? beatType;
			}
		}
		var harmony = firstMeasure == null ? null : firstMeasure.Element("harmony");
		if (harmony != null) {
			var root = harmony.Element("root");
			int alter = (int?)root.Element("root-alter") ?? 0;
			var kind = harmony.Element("kind");
			chordName = (string)root.Element("root-step") + (alter > 0 ? "#" : alter < 0 ? "b" : string.Empty)
				+ ((string)kind.Attribute("text") ?? ((string)kind == "minor" ? "m" : string.Empty));
		}
	}

	public void ReadNote()
	{
		noteIndex++;
		atMeasuresEnd = noteIndex >= notes.Count;
	}

	private XElement Technical(string name)
	{
		var note = notes[noteIndex];
		return note.Descendants("technical").Select(t => t.Element(name)).FirstOrDefault(e => e != null);
	}

	public int GetDuration()
	{
		return (int?)notes[noteIndex].Element("duration") ?? 0;
	}

	public int GetDivisions()
	{
		return divisions;
	}

	public int[] GetBeatType()
	{
		return new[] { beat, beatType };
	}

	// The string number, 1 for the highest string.
	public int GetString()
	{
		return (int?)Technical("string") ?? 0;
	}

	public int GetFret()
	{
		return (int?)Technical("fret") ?? 0;
	}

	// The plucking finger: "T" for the thumb, "1" to "3" for the others.
	public string GetFingering()
	{
		var fingering = Technical("fingering");
		return fingering == null ? string.Empty : fingering.Value.Trim();
	}

	public string GetChordName()
	{
		return chordName;
	}
}
