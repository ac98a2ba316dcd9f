/*
 * Sets up the piano keyboard's pitch range from the two ChordService note ranges and colours the
 * keys of the current chord. On tablets the full span is built once. Other devices rebuild the
 * keyboard to show the lower or the upper span as the range flags change. Setting CurrentChord or
 * a range flag ends in UpdateKeyboardDisplay, which resets every key and paints the chord's
 * pitches for each enabled range.
 */
using System.Collections.Generic;
using UnityEngine;

public class KeyboardController : MonoBehaviour
{
	[SerializeField]
	private Keyboard keyboard;

	private static bool UseTabletLayout
	{
		get
		{
			return DevicePolicy.IsIpad;
		}
	}

	private static ChordService.Range LowerNoteRange
	{
		get
		{
			return ChordService.NoteRangeForIndex(0);
		}
	}

	private static ChordService.Range UpperNoteRange
	{
		get
		{
			return ChordService.NoteRangeForIndex(1);
		}
	}

	private string currentChord;

	/// <summary>
	/// The defaults are the same as the default range list in NoteRangeObserver: lower off, upper
	/// on.
	/// </summary>
	private bool showLowerRange = false;
	private bool showUpperRange = true;

	public string CurrentChord
	{
		get
		{
			return currentChord;
		}
		set
		{
			currentChord = value;
			
			UpdateKeyboardDisplay();
		}
	}

	private void Awake()
	{
		// Tablets start at the lower range's minimum. Other devices start at its maximum, where
		// the upper span begins.
		keyboard.SetPitchRange(UseTabletLayout ? LowerNoteRange.Min : LowerNoteRange.Max, UpperNoteRange.Max);
	}
	
	void Start()
	{
		UpdateNoteRange();
	}

	/// <summary>
	/// Indexes other than 0 and 1 change nothing, but the display is still refreshed.
	/// </summary>
	public void SetNoteRangeEnabled(int index, bool enabled)
	{
		if(index == 0)
		{
			showLowerRange = enabled;
		}
		else if(index == 1)
		{
			showUpperRange = enabled;
		}

		UpdateNoteRange();
	}
	
	private void UpdateNoteRange()
	{
		if(!UseTabletLayout)
		{
			// On phones the upper flag alone picks the span: lower max to upper max when set, and
			// lower min to lower max otherwise.
			var start = showUpperRange ? LowerNoteRange.Max : LowerNoteRange.Min;
			
			var end = showUpperRange ? UpperNoteRange.Max : LowerNoteRange.Max;
			
			keyboard.SetPitchRange(start, end);
		}
		
		UpdateKeyboardDisplay();
	}
	
	private void UpdateKeyboardDisplay()
	{
		// Reset clears intensities first, so keys from the previous chord go dark before the new
		// pitches are lit.
		keyboard.Reset();

		if(currentChord != null)
		{
			foreach(var pitch in PitchesForChord(currentChord))
			{
				keyboard.SetColorForPitch(pitch, IsLowerNoteRange(pitch) ? LowerColor(currentChord) : UpperColor(currentChord));
				keyboard.SetColorIntensityForPitch(pitch, 1.0f);
				keyboard.SetProgressColorIntensityForPitch(pitch, 0.0f);
				keyboard.SetLabelForPitch(pitch, pitch == 60 ? "C" : string.Empty);
			}
		}
	}
	
	private List<int> PitchesForChord(string chord)
	{
		var pitches = new List<int>();
		
		if(showLowerRange)
		{
			// Finger counts per range come from the current level, so higher levels can add
			// pitches to the same chord.
			pitches.AddRange(ChordService.PitchesForChordForRange(chord, 0, PianokeLevelController.FingerCountForRangeForLevel(0, PianokeLevelController.CurrentLevel)));
		}
		
		if(showUpperRange)
		{
			pitches.AddRange(ChordService.PitchesForChordForRange(chord, 1, PianokeLevelController.FingerCountForRangeForLevel(1, PianokeLevelController.CurrentLevel)));
		}

		return pitches;
	}
	
	private static Color UpperColor(string chord)
	{
		return ChordMediaManager.GetColorForChord(chord);
	}
	
	private static Color LowerColor(string chord)
	{
		var color = UpperColor(chord);
		
	    // Lower-range keys use the chord colour at half brightness with alpha 1: (1, 0.6, 0.2)
	    // becomes (0.5, 0.3, 0.1).
	    return new Color(0.5f * color.r, 0.5f * color.g, 0.5f * color.b);
	}
	
	private static bool IsLowerNoteRange(int pitch)
	{
		// The range is half-open, so a pitch equal to the lower maximum takes the upper colour.
		return pitch >= LowerNoteRange.Min && pitch < LowerNoteRange.Max;
	}
	
	private static bool IsUpperNoteRange(int pitch)
	{
		return pitch >= LowerNoteRange.Max && pitch <= UpperNoteRange.Max;
	}
}
