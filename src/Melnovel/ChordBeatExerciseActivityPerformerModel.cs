using System;
using System.IO;
using System.Text;
using Peldevio;
using Peldevio.Activity;
using UnityEngine;

namespace Melnovel
{
    /// <summary>
    /// Chord beat exercise activity performer model, builds the exercise song from the chosen chords
    /// </summary>
    public class ChordBeatExerciseActivityPerformerModel : PlayerExerciseActivityPerformerModel
    {
        /// <summary>
        /// Organized array of template chords
        /// </summary>
        private static readonly string[] TemplateChords = { "X", "Y", "Z" };

        /// <summary>
        /// Path for song template resource
        /// </summary>
        private const string SongTemplateResourcePath = "Melnovel/PlayerExerciseSongTemplate";

        /// <summary>
        /// Chord beat exercise activity
        /// </summary>
        public IChordBeatExerciseActivity ChordBeatExerciseActivity { get { return Activity as IChordBeatExerciseActivity; } }

        /// <summary>
        /// Shortcut to get the first chord
        /// </summary>
        private string Chord1 { get { return ChordBeatExerciseActivity.Chords[0]; } }

        /// <summary>
        /// Shortcut to get the second chord
        /// </summary>
        private string Chord2 { get { return ChordBeatExerciseActivity.Chords[1]; } }

        /// <summary>
        /// Shortcut to get the third chord
        /// </summary>
        private string Chord3 { get { return ChordBeatExerciseActivity.Chords.Count > 2 ? ChordBeatExerciseActivity.Chords[2] : null; } }

        /// <summary>
        /// Expected chords per minute as selected by player or a default
        /// </summary>
		public int ChordsPerMinute { get { return Configuration; } }

        /// <summary>
        /// Load the song
        /// </summary>
        /// <param name="success"></param>
        /// <param name="failure"></param>
        /// <param name="progress"></param>
        public override void LoadSong(Action<Song> success, Action failure, Action<float> progress)
        {
            if (progress != null)
            {
                progress(0f);
            }

            if (success != null)
            {
                success(CreateSong(Chord1, Chord2, String.IsNullOrEmpty(Chord3) ? Chord1 : Chord3, ChordsPerMinute));
            }

            if (progress != null)
            {
                progress(1f);
            }
        }

        /// <summary>
        /// Create a song from the set activity parameters
        /// </summary>
        /// <param name="chord1"></param>
        /// <param name="chord2"></param>
        /// <param name="chord3"></param>
        /// <param name="chordsPerMinute"></param>
        /// <returns></returns>
        private static Song CreateSong(string chord1, string chord2, string chord3, int chordsPerMinute)
        {
            // Calculate number of measures to produce, rounded up to an even number when a third chord is used
            int chordsPerPart = 2 * chordsPerMinute;
            int numberOfMeasures = (chordsPerPart * 60) / 240;
            if (numberOfMeasures % 2 == 1 && !chord1.Equals(chord3))
            {
                numberOfMeasures = 2 * Mathf.CeilToInt(numberOfMeasures * 0.5f);
            }

            // Get song template resource
            string template = Resources.Load<TextAsset>(SongTemplateResourcePath).text;

            // Replace template chords with chords
            string[] chords = { chord1, chord2, chord3 };

            // Replace root step names
            template = template.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[0]), string.Format("<root-step>{0}</root-step>", chords[0]));
            template = template.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[1]), string.Format("<root-step>{0}</root-step>", chords[1]));

            // Replace notes
            template = template.Replace(string.Format("<step>{0}</step>", TemplateChords[0]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[0])));
            template = template.Replace(string.Format("<step>{0}</step>", TemplateChords[1]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[1])));

            // Allocate string builder
            StringBuilder builder = new StringBuilder(2 << 20);

            // Get the measures from part 1, limit the end of part 1
            Tuple<string, int, int> measureResult = TemplateMeasureForPart("P1", template);
            string measure = measureResult.Item1;
            int measureStart = measureResult.Item2;
            int measureEnd = measureResult.Item3;
            builder.Append(template.Substring(0, measureStart));

            // Duplicate measure between first measure and last
            for (int i = 2; i <= numberOfMeasures; i++)
            {
                string measureForNumber = measure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", i));
                measureForNumber = measureForNumber.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[2]), string.Format("<root-step>{0}</root-step>", chords[i % 2 == 1 ? 0 : 2]));
                builder.Append(measureForNumber);
            }

            // Get the measures from part 2, limit the end of part 2
            measureResult = TemplateMeasureForPart("P2", template);
            measure = measureResult.Item1;
            measureStart = measureResult.Item2;
            builder.Append(template.Substring(measureEnd, measureStart - measureEnd));
            measureEnd = measureResult.Item3;

            // Duplicate measure between first measure and last
            for (int i = 2; i <= numberOfMeasures; i++)
            {
                string measureForNumber = measure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", i));
                measureForNumber = measureForNumber.Replace(string.Format("<step>{0}</step>", TemplateChords[2]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[i % 2 == 1 ? 0 : 2])));
                builder.Append(measureForNumber);
            }

            // Get the measures from part 3, limit the end of part 3
            measureResult = TemplateMeasureForPart("P3", template);
            measure = measureResult.Item1;
            measureStart = measureResult.Item2;
            builder.Append(template.Substring(measureEnd, measureStart - measureEnd));
            measureEnd = measureResult.Item3;

            // Duplicate measure between first measure and last
            for (int i = 2; i <= numberOfMeasures; i++)
            {
                string measureForNumber = measure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", i));
                builder.Append(measureForNumber);
            }

            // Whatever remains we copy to the resulting template
            builder.Append(template.Substring(measureEnd));

            // Assign the final template
            template = builder.ToString();

            // Create the song
            Song song = new Song();
            song.Assign(template);

            // Set tempo and title
            song.tempo = new Tempo(chordsPerPart, (uint)(numberOfMeasures + 1));
            song.title = chord1 + " & " + chord2 + (!chord1.Equals(chord3) ? " & " + chord3 : String.Empty) + " at " + chordsPerMinute + " chords / minute";

            // Done!
            return song;
        }

        /// <summary>
        /// Return measure for part, start index and end index
        /// </summary>
        /// <param name="partId"></param>
        /// <param name="xml"></param>
        private static Tuple<string, int, int> TemplateMeasureForPart(string partId, string xml)
        {
            int indexOfMeasure = xml.IndexOf("<measure number=\"2\"", xml.IndexOf(string.Format("<part id=\"{0}\">", partId)));
            int indexOfEndOfMeasure = xml.IndexOf("</measure>", indexOfMeasure) + "</measure>".Length + 1;
            string measure = xml.Substring(indexOfMeasure, indexOfEndOfMeasure - indexOfMeasure);
            return new Tuple<string, int, int>(measure, indexOfMeasure, indexOfEndOfMeasure);
        }
    }
}
