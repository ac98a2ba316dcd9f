/*
 * Reads the stored list of enabled note ranges and reports each range's flag through
 * onNoteRangeChanged. It does this once at start and again whenever the "enabled_note_ranges"
 * setting changes, so listeners can follow the setting without reading the profile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class NoteRangeObserver : MonoBehaviour
{
	[System.Serializable]
	public class NoteRangeEnableEvent : UnityEvent<int, bool>
	{
	}

	public NoteRangeEnableEvent onNoteRangeChanged;
	
	private void Start()
	{
    	PlayerProfile.nameToUpdateEvent["enabled_note_ranges"] += OnNoteRangeSettingUpdated;
    	OnNoteRangeChanged();
	}

	private void OnDestroy()
	{
		PlayerProfile.nameToUpdateEvent["enabled_note_ranges"] -= OnNoteRangeSettingUpdated;
	}

	private void OnNoteRangeSettingUpdated(string name, int value)
	{
		// The int payload is ignored, and the whole list is read again.
		OnNoteRangeChanged();
	}

	private void OnNoteRangeChanged()
	{
		// The list is read by index up to ChordService.NoteRangeCount, so it needs at least that
		// many entries.
		var enabledNoteRanges = PlayerProfile.GetBoolList("enabled_note_ranges", new List<bool> { false, true });
		
		for(var rangeIndex = 0; rangeIndex < ChordService.NoteRangeCount; rangeIndex++)
		{
			onNoteRangeChanged.Invoke(rangeIndex, enabledNoteRanges[rangeIndex]);
		}
	}
}
