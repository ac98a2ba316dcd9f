/*
 * Runs a chord-change exercise across a set of UI pages. SetChords resets progress, shows the
 * chord images and opens page 0. StartExercise builds a song from an XML template resource, stores
 * it in CurrentSong, passes it to the audio session if one exists and raises OnStartExercise. The
 * user's answer after playback moves to page 2 or 3 or ends the exercise. DismissExercise then
 * reports the best comfortable tempo, or failure when none was reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Peldevio.Activity;
public class PlayerExerciseController : MonoBehaviour
{
    const string SongTemplateResourcePath = "Melnovel/PlayerExerciseSongTemplate";
    /// <summary>
    /// Placeholder chord names in the template XML, replaced by the first chord, the second chord
    /// and the alternating chord in that order.
    /// </summary>
    static readonly string[] TemplateChords = new string[] { "X", "Y", "Z"  };
    [Serializable]
    public class PlayerExcerciseFinished : UnityEvent<int, string, string, string> { }
    
    [Serializable]
    public class PlayerExcerciseFinishedFirstTime : UnityEvent<int, string, string, string> { }

    public GameObject[] pages;
    public UnityEngine.UI.Image firstChordImage;
    public UnityEngine.UI.Image secondChordImage;
    public UnityEngine.UI.Image firstChordChart;
    public UnityEngine.UI.Image secondChordChart;
    public UnityEvent OnStartExercise;
    public PlayerExcerciseFinished OnPlayerExerciseFinished;
    public PlayerExcerciseFinishedFirstTime OnPlayerExerciseFinishedFirstTime;
    public UnityEvent OnPlayerExerciseFailed;

    private string chord1;
    private string chord2;
    private string chord3;
    private Song song;
    /// <summary>
    /// Highest tempo the user rated comfortable since SetChords; 0 means none yet.
    /// </summary>
    private int accomplishedChordsPerMinute;
    public int ChordsPerMinute { get; set; }
    public string Chord1
    {
        get
        {
            return chord1;
        }
        set
        {
            chord1 = value;
            firstChordImage.sprite = ChordMediaManager.ChordSymbolForChord(chord1);
            firstChordChart.sprite = ChordMediaManager.ChordMapForChord(chord1);
        }
    }
    public string Chord2
    {
        get
        {
            return chord2;
        }
        set
        {
            chord2 = value;
            secondChordImage.sprite = ChordMediaManager.ChordSymbolForChord(chord2);
            secondChordChart.sprite = ChordMediaManager.ChordMapForChord(chord2);
        }
    }
    public string Chord3
    {
        get
        {
            return chord3;
        }
        set
        {
            chord3 = value;
        }
    }
    public void SetChords(string chord1, string chord2)
    {
        accomplishedChordsPerMinute = 0;
        Chord1 = chord1;
        Chord2 = chord2;
        // Cleared so that StartExercise falls back to Chord1 as the third chord.
        Chord3 = string.Empty;
        ShowPage(0);
    }
    public void ShowPage(int index)
    {
        for (int i = 0; i < pages.Length; i++)
        {
            pages[i].SetActive(i == index);
        }
    }
    public void StartExercise(int chordsPerMinute)
    {
        ChordsPerMinute = chordsPerMinute;
        // With no Chord3, Chord1 stands in as the third chord, and CreateSong then skips its
        // rounding to an even measure count.
        CurrentSong.song = CreateSong(Chord1, Chord2, String.IsNullOrEmpty(Chord3) ? Chord1 : Chord3, chordsPerMinute);
        CurrentSong.isPreview = false;
        if (FourChordsAudioSession.Instance) FourChordsAudioSession.Instance.createSong(CurrentSong.song, false);
        OnStartExercise.Invoke();
    }
    public void StartExercise()
    {
        StartExercise(ChordsPerMinute);
    }
    public void StartFasterExercise()
    {
        // Steps up by 20 chords per minute, e.g. 20 to 40 to 60, and does nothing once
        // ChordsPerMinute reaches 60.
        if (ChordsPerMinute < 60) StartExercise(ChordsPerMinute + 20);
    }
    public void OnPlayerDismissed()
    {
        ShowPage(1);
    }
    public void UserRespondedComfortable()
    {
        accomplishedChordsPerMinute = Math.Max(ChordsPerMinute, accomplishedChordsPerMinute);
        // Below 60 the user is offered a faster run on page 2; at 60 or above the exercise ends.
        if (ChordsPerMinute < 60) ShowPage(2);
        else DismissExercise();

        MellevelAnalytics.Instance ().MixpanelLogEvent ("Beat Exercise Completed", new Dictionary<string,object>{{"BPM",accomplishedChordsPerMinute},{"Comfortable", true }});
    }
    public void UserRespondedUncomfortable()
    {
        ShowPage(3);

        MellevelAnalytics.Instance ().MixpanelLogEvent ("Beat Exercise Completed", new Dictionary<string,object>{{"BPM",ChordsPerMinute},{"Comfortable", false }});
    }
    public void DismissExercise()
    {
        if (accomplishedChordsPerMinute > 0)
        {
            // The key records that a result was reported before. The first success raises the
            // first-time event and sets the key, so later successes raise the regular event.
            if (PlayerPrefs.HasKey("PROFILELOG"))
            {
                OnPlayerExerciseFinished.Invoke(accomplishedChordsPerMinute, Chord1, Chord2, Chord3);
            }
            else
            {
                OnPlayerExerciseFinishedFirstTime.Invoke(accomplishedChordsPerMinute, Chord1, Chord2, Chord3);
                PlayerPrefs.SetInt("PROFILELOG", 1);
            }
        }
        else
        {
            OnPlayerExerciseFailed.Invoke();
        }
    }

    static Song CreateSong(string chord1, string chord2, string chord3, int chordsPerMinute)
    {
        // Two beats per chord, and measures = beats / 4 with integer division, so 40 chords per
        // minute gives 80 beats and 20 measures.
        int beats = 2 * chordsPerMinute;
        int measures = (60 * beats) / 240 ;
        // With a distinct third chord an odd count is rounded up; for example, 30 chords per
        // minute gives 15 measures, raised to 16.
        if (measures % 2 == 1 && !chord1.Equals(chord3))
        {
            measures = 2 * Mathf.CeilToInt(0.5f * measures);  // Ensure an even number of measures (so that they will alternate).
        }
        // The first two placeholders are filled once across the whole template, as chord symbols
        // and as base notes. After this, xml is not changed again, so every offset below refers to
        // the same string.
        string xml = Resources.Load<TextAsset>(SongTemplateResourcePath).text;
        string[] chords = new[] { chord1, chord2, chord3 };
        xml = xml.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[0]), string.Format("<root-step>{0}</root-step>", chords[0]));
        xml = xml.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[1]), string.Format("<root-step>{0}</root-step>", chords[1]));
        xml = xml.Replace(string.Format("<step>{0}</step>", TemplateChords[0]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[0])));
        xml = xml.Replace(string.Format("<step>{0}</step>", TemplateChords[1]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[1])));
        System.Text.StringBuilder sb = new System.Text.StringBuilder(1024 * 1024 * 2);
        Tuple<string, int, int> measureComponents = TemplateMeasureForPart("P1", xml);
        string templateMeasure = measureComponents.Item1;
        int measuresStart = measureComponents.Item2;
        int measuresEnd = measureComponents.Item3;
        // Everything up to part P1's measure 2 is kept as it is, measure 1 included; the template
        // measure itself is replaced by the generated copies.
        sb.Append(xml.Substring(0, measuresStart));
        // With fewer than 2 measures these loops append nothing, and each part loses its template
        // measure.
        for (int m = 2 ; m <= measures ; m++)
        {
            string measure = templateMeasure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", m));
            // Odd measures get the first chord and even ones the third, e.g. measure 2 gets chord3
            // and measure 3 gets chord1.
            measure = measure.Replace(string.Format("<root-step>{0}</root-step>", TemplateChords[2]), string.Format("<root-step>{0}</root-step>", chords[m % 2 == 1 ? 0 : 2]));
            sb.Append(measure);
        }
        measureComponents = TemplateMeasureForPart("P2", xml);
        templateMeasure = measureComponents.Item1;
        measuresStart = measureComponents.Item2;
        // Copies the text between the previous part's template measure and this one. measuresEnd
        // must still hold the previous part's end here, so it is updated only afterwards.
        sb.Append(xml.Substring(measuresEnd, measuresStart - measuresEnd));
        measuresEnd = measureComponents.Item3;
        for (int m = 2 ; m <= measures ; m++)
        {
            string measure = templateMeasure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", m));
            measure = measure.Replace(string.Format("<step>{0}</step>", TemplateChords[2]), string.Format("<step>{0}</step>", ChordService.BaseNoteForChord(chords[m % 2 == 1 ? 0 : 2])));
            sb.Append(measure);
        }
        measureComponents = TemplateMeasureForPart("P3", xml);
        templateMeasure = measureComponents.Item1;
        measuresStart = measureComponents.Item2;
        sb.Append(xml.Substring(measuresEnd, measuresStart - measuresEnd));
        measuresEnd = measureComponents.Item3;
        for (int m = 2 ; m <= measures ; m++)
        {
            string measure = templateMeasure.Replace("<measure number=\"2\"", string.Format("<measure number=\"{0}\"", m));
            sb.Append(measure);
        }
        sb.Append(xml.Substring(measuresEnd));
        xml = sb.ToString();
        Song song = new Song();
        song.Assign(xml);
        song.tempo = new Tempo(beats, (uint)(measures + 1));
        // The title names the third chord only when it differs from the first.
        song.title = chord1 + " & " + chord2 + (!chord1.Equals(chord3) ? (" & " + chord3) : string.Empty) + " at " + chordsPerMinute + " chords / minute";
        return song;
    }
    static Tuple<string, int, int> TemplateMeasureForPart(string partId, string xml)
    {
        // Finds the first measure numbered 2 after the part's opening tag, so the template needs
        // parts P1, P2 and P3 in that order, each with such a measure.
        int measuresStart = xml.IndexOf("<measure number=\"2\"", xml.IndexOf("<part id=\"" + partId + "\">"));
        int measuresEnd = xml.IndexOf("</measure>", measuresStart) + "</measure>".Length + 1;  // +1 for newline.
        string templateMeasure = xml.Substring(measuresStart, measuresEnd - measuresStart);
        return new Tuple<string, int, int>(templateMeasure, measuresStart, measuresEnd);
    }
}
