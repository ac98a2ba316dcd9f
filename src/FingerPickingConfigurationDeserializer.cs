using System.Collections.Generic;
using UnityEngine;

public class FingerPickingConfigurationDeserializer
{
	public FingerPickingConfiguration Deserialize(string path, string pluck)
	{
		GameObject go = new GameObject ("MusicXMLtabParser");
		MusicXMLtabParser parser = go.AddComponent<MusicXMLtabParser> ();

		parser.InitializeReader (path);

		// This is the first step, we need to get the time signature, which is defined in the first measure of the first sequence.
		// Similarly, the tempo, which we don't need for this particular function, is also defined in the first measure of the first sequence.
		// Therefore we dont have to load/instantiate the score, and we can just read until the first measure.
		parser.ReadUntilFirstBar (pluck);

		List<FingerPickingNote> notes = new List<FingerPickingNote> ();
		parser.ReadNote ();
		while (!parser.atMeasuresEnd) {
			// Time for notes in musicXML are represented with a <duration> tag. For a Time signature of 4/4, quarter notes (or crochet) are represented with a duration of 384. A half note has a duration of 768, and a measure a duration of 1536.
			// In order to normalize times, we need to read the second time signature field and derive from this.
			float duration = parser.GetDuration ();
			float divisions = parser.GetDivisions ();
			float noteValue = 4 * divisions * parser.beat / parser.beatType;

			// Actual defines the actual length of the note, and must be between 0 and 1. 0.5 would be a half note, 0.25 a quarter note, 1 a (full) measure.
			float actual = duration / noteValue;

			FingerPickingNote note = new FingerPickingNote()
			{
				stringIndex = parser.GetString() - 1,
				fretIndex = parser.GetFret(),
				duration = actual,
				fingering = parser.GetFingering(),
			};

			notes.Add(note);
			parser.ReadNote ();
		}

		// A second step.
		// We need to extract the amount of beats per measure from <time><beat> and the kind of beat counted from <time><beat-type>. At the same point in the XML we should have the chord name.
		TimeSignature timeSignature = new TimeSignature(parser.beat, parser.beatType);
		string chord = parser.GetChordName();
		
		Object.Destroy (parser.gameObject);

		return new FingerPickingConfiguration() { 
			notes = notes, 
			timeSignature = timeSignature,
			chord = chord,
		};
	}
}
