/*
 * Holds the selected chord for one roller, picked through the shared choice popup from a list the
 * caller supplies. It keeps the chord symbol image and the chord map image in step with that
 * chord.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ChordRoll : MonoBehaviour
{
	public string activeChord; 

	public UnityAction<string> onFirstNoteChanged;

	public Image m_chordMap;    
	public Image m_targetChordGraphic;
	public Sprite m_noneSprite;

	private List<string> _availableChordsForRoller;

	void OnEnable ()
	{
		ReloadChordMap ();
	}

	/// <summary>
	/// Index 0 is selected at once, so onFirstNoteChanged fires during Init whenever the list is
	/// non-empty; an empty list leaves activeChord unchanged.
	/// </summary>
	public void Init (List<string> chords)
	{
		SetAvailableChords (chords);
		
		SelectChordByIndex (0);
	}

	public void OnClick ()
	{
			if(_availableChordsForRoller != null && _availableChordsForRoller.Count > 0)
			{
				// The popup's callback is SelectChordByIndex, so the picked row index maps
				// straight back into the same list.
				ChoicePopupModal.Instance ().OpenModalWithChoices ("Select chord",
			                                                   _availableChordsForRoller.ToArray (),
			                                                   null, 
			                                                   SelectChordByIndex,
			                                                   null);
			}
	}
	
	public void SetAvailableChords (List<string> chords)
	{
		// Stores the caller's list itself, not a copy, so later edits to that list show up in the
		// popup.
		_availableChordsForRoller = chords;
	}

	public List<string> AvailableChords ()
	{
		return _availableChordsForRoller;
	}
		
	public void SelectChordByIndex (int index)
	{
		if(index >= 0 && index < _availableChordsForRoller.Count)
		{
			SetCurrentChord (_availableChordsForRoller[index]);
		
			if (onFirstNoteChanged != null)
			onFirstNoteChanged.Invoke (activeChord);
		}
	}

	public void SetCurrentChord (string newChord)
	{
		Debug.Log("SetCurrentChord");
		activeChord = newChord;
		
		// An empty name or the controller's empty-chord marker shows m_noneSprite instead of a
		// looked-up symbol.
		if(activeChord != string.Empty && activeChord != ChordRollController.EMPTY_CHORD_NAME)
			m_targetChordGraphic.sprite = ChordMediaManager.ChordSymbolForChord(activeChord);
		else
			m_targetChordGraphic.sprite = m_noneSprite;

		ReloadChordMap();
	}
	
	public void ReloadChordMap ()
	{
		// The map is enabled first and switched off again when activeChord is null, empty or the
		// empty-chord marker.
		m_chordMap.enabled = true;
		if(m_chordMap != null && activeChord != null &&
		   activeChord != string.Empty && activeChord != ChordRollController.EMPTY_CHORD_NAME)
		{	
			m_chordMap.sprite = ChordMediaManager.ChordMapForChord(activeChord);
		}
		else
		{
			m_chordMap.enabled = false;
		}
	}
}
