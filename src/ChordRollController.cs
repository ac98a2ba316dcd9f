/*
 * Drives a row of chord pickers: roller 0 picks the first chord, roller 1 offers only the chords
 * the progression filter allows after it, and an optional roller 2 offers those same chords plus a
 * None entry, minus roller 1's choice. Changes reach UpdateChords and SetSecondChord through the
 * rollers' onFirstNoteChanged events. OnClick hands the selected chords to whichever exerciser is
 * assigned.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine;

public class ChordRollController : MonoBehaviour
{
    /// <summary>
    /// Sentinel placed first in roller 2's list; OnClick turns it into an empty Chord3, and
    /// SetAllRollPositions falls back to it for an unknown third chord.
    /// </summary>
    public static string EMPTY_CHORD_NAME = "None";
    public OneMinuteExercise m_oneMinuteLessonExerciser;
    public PlayerExerciseController m_beatExerciser;

    public List<ChordRoll> m_rollBases;

    bool m_useThreeChords = false;

    public bool DisableThirdChord
    {
        set
        {
            m_useThreeChords = !value;
        }
    }

    /// <summary>
    /// Reads the last entry of AvailableChords, so an empty list throws here. Roller 1 listens only
    /// when a third roller exists. UpdateChords is called at the end so rollers 1 and 2 get their
    /// lists without relying on an event from SetCurrentChord.
    /// </summary>
    void Start()
    {
        string lastAvailableChord = MelnovelLessonManager.Instance().AvailableChords[MelnovelLessonManager.Instance().AvailableChords.Count - 1];

        for (int i = 0; i < m_rollBases.Count; i++)
        {
            m_rollBases[i].Init(MelnovelLessonManager.Instance().AvailableChords);

            if (i == 0)
            {
                m_rollBases[i].onFirstNoteChanged += UpdateChords;
                m_rollBases[i].SetCurrentChord(lastAvailableChord);
            }
            else if (i == 1 && m_rollBases.Count > 2)
            {
                m_rollBases[i].onFirstNoteChanged += SetSecondChord;
            }
        }

        UpdateChords(lastAvailableChord);
    }

    /// <summary>
    /// Example: the filter returns C, G, Am, F and the lesson allows C, G, F. Roller 1 gets C, G,
    /// F, and roller 2 gets None, C, G, F minus roller 1's active chord. A null filter result
    /// changes nothing.
    /// </summary>
    private void UpdateChords(string selectedChord)
    {
        if (m_rollBases.Count > 0)
        {
            List<string> filteredChords = ChordProgressionFilter.GetFilteredChords(selectedChord);
            if (filteredChords != null)
            {
                var chords = CrossOfAllowedChords(filteredChords);
                SetChordsForRollerIndex(1, chords);

                if (m_rollBases.Count > 2 && m_rollBases[2] != null)
                {
                    List<string> chordsExistOrEmpy = new List<string>();
                    chordsExistOrEmpy.AddRange(chords);
                    chordsExistOrEmpy.Insert(0, EMPTY_CHORD_NAME);
                    // Read after roller 1 was reset to its first entry; Remove drops only the
                    // first match.
                    chordsExistOrEmpy.Remove(m_rollBases[1].activeChord);
                    SetChordsForRollerIndex(2, chordsExistOrEmpy);
                }
            }
        }
    }

    /// <summary>
    /// The argument is ignored; the list comes from roller 1's current chords and selection.
    /// </summary>
    private void SetSecondChord(string selectedChord)
    {
        if (m_rollBases.Count > 2)
        {
            List<string> chordsExistOrEmpy = new List<string>();
            chordsExistOrEmpy.AddRange(m_rollBases[1].AvailableChords());
            chordsExistOrEmpy.Insert(0, EMPTY_CHORD_NAME);
            chordsExistOrEmpy.Remove(m_rollBases[1].activeChord);

            SetChordsForRollerIndex(2, chordsExistOrEmpy);
        }
    }

    private void SetChordsForRollerIndex(int index, List<string> newChords)
    {
        List<string> newChordsClone = new List<string>();
        newChordsClone.AddRange(newChords);

        m_rollBases[index].SetAvailableChords(newChordsClone);
        m_rollBases[index].SelectChordByIndex(0);
        m_rollBases[index].ReloadChordMap();
    }

    /// <summary>
    /// Keeps the entries of allowedChords that the lesson offers, in their order, with duplicates
    /// kept.
    /// </summary>
    private List<string> CrossOfAllowedChords(List<string> allowedChords)
    {
        List<string> retVal = new List<string>();

        for (int i = 0; i < allowedChords.Count; i++)
        {
            if (MelnovelLessonManager.Instance().AvailableChords.Contains(allowedChords[i]))
            {
                retVal.Add(allowedChords[i]);
            }
        }

        return retVal;
    }

    public void SetAllRollPositions(string a, string b, string c)
    {
        Debug.Log(a);
        m_rollBases[0].SetCurrentChord(a);
        Debug.Log(b);
        m_rollBases[1].SetCurrentChord(b);
        Debug.Log(c);

        // Only a chord known to GetAllMelnovelChords is accepted; anything else selects None.
        if (m_rollBases.Count > 2)
        {
            if (MelnovelLessonManager.GetAllMelnovelChords().Contains(c))
            {
                m_rollBases[2].SetCurrentChord(c);
            }
            else
            {
                m_rollBases[2].SetCurrentChord(EMPTY_CHORD_NAME);
            }
        }
    }

    /// <summary>
    /// The one-minute exerciser takes precedence and gets two chords. chordsPerMinute reaches only
    /// the beat exerciser, whose settings are all assigned before StartExercise, activation and
    /// ShowPage(1).
    /// </summary>
    public void OnClick(int chordsPerMinute)
    {
        if (m_oneMinuteLessonExerciser != null)
        {
            m_oneMinuteLessonExerciser.OpenOneMinuteExercise(m_rollBases[0].activeChord,
                                                             m_rollBases[1].activeChord);
        }
        else if (m_beatExerciser != null)
        {
            m_beatExerciser.SetChords(m_rollBases[0].activeChord, m_rollBases[1].activeChord);

            if (m_rollBases[2].activeChord != EMPTY_CHORD_NAME)
            {
                m_beatExerciser.Chord3 = m_rollBases[2].activeChord;
            }
            else
            {
                m_beatExerciser.Chord3 = string.Empty;
            }

            m_beatExerciser.ChordsPerMinute = chordsPerMinute;
            m_beatExerciser.StartExercise();
            m_beatExerciser.gameObject.SetActive(true);
            m_beatExerciser.ShowPage(1);
        }
    }
}
