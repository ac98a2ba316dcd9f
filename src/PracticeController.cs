/*
 * The chord practice overlay of the song player: it offers the chords of the current song in a
 * chord chooser, follows chord-level changes, and can switch to finger-picking practice. Opening
 * and closing the overlay is reported through its events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class PracticeController : StateBehaviour
{
	public UnityEvent OnPracticeOverlayOpened;
	public UnityEvent OnPracticeOverlayClosed;

	public DynamicChordChooser chordChooser;
	public ChordVideoDisplay chordVideoDisplay;
	public HideableUIWidget overlayWidget;
	public FingerPickingTab fingerPickingTab;
	public GameObject learnThisChordButton;
	public Transform transposeContainer;

	public override void Enter()
	{
		base.Enter();
		OnPracticeOverlayOpened.Invoke();
	}

	public override void Exit()
	{
		base.Exit();
		StopChordVideo();
		OnPracticeOverlayClosed.Invoke();
	}

	public void PopulateChords()
	{
		if (CurrentSong.song != null)
		{
			chordChooser.Chords = new List<string>(CurrentSong.song.usedChords());
			if (chordChooser.Chords.Count > 0)
			{
				chordChooser.CurrentChord = chordChooser.Chords[0];
			}
		}
	}

	public void SetCurrentChordIndex(int index)
	{
		if (index >= 0 && index < chordChooser.Chords.Count)
		{
			chordChooser.CurrentChord = chordChooser.Chords[index];
		}
	}

	public void LevelChanged()
	{
		string chord = chordChooser.CurrentChord;
		PopulateChords();
		if (chord != null && chordChooser.Chords.Contains(chord))
		{
			chordChooser.CurrentChord = chord;
		}
	}

	public void StopChordVideo()
	{
		if (chordVideoDisplay != null)
		{
			chordVideoDisplay.HideVideo();
		}
	}

	public void CloseWithAnimation()
	{
		StopChordVideo();
		if (overlayWidget != null)
		{
			overlayWidget.Hide();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	public void PracticeFingerPicking()
	{
		gameObject.SetActive(true);
		fingerPickingTab.gameObject.SetActive(true);
	}
}
