/*
 * Drives the tuner UI from the tuner's target-pitch and offset callbacks. A target pitch becomes a
 * note letter, a sharp sign shown for names ending in "#", and an octave number. An offset in
 * semitones rotates the needle in 3-cent steps and picks the in-tune or out-of-tune colour for the
 * texts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

/// <summary>
/// A component that handles the chromatic tuner UI.
/// </summary>
public class ChromaticTunerDisplay : MonoBehaviour
{
	/// <summary>
	/// A UI image that represents needle for pitch error.
	/// </summary>
	[SerializeField]
	private Image needle;

	/// <summary>
	/// A UI Text that shows note name of the target pitch.
	/// </summary>
	[SerializeField]
	private Text note;

	/// <summary>
	/// A UI Text that is enabled when the target pitch is a sharp note.
	/// </summary>
	[SerializeField]
	private Text sharp;

	/// <summary>
	/// A UI Text that is enabled and updated according to the target pitch.
	/// </summary>
	[CanBeNull]
	[SerializeField]
	private Text octave;

	/// <summary>
	/// Color of UI components when the piano is in tune state.
	/// </summary>
	public Color inTuneColor = Color.green;

	/// <summary>
	/// Color of UI components when the piano is out of tune state.
	/// </summary>
	public Color outTuneColor = Color.white;

	/// <summary>
	/// Enables octave text.
	/// </summary>
	public bool enableOctaveDisplay = true;

	/// <summary>
	/// Called by Unity on initialisation.
	/// </summary>
	private void Awake()
	{
		// octave is marked CanBeNull, so it may be left unassigned.
		if (octave != null) octave.gameObject.SetActive(enableOctaveDisplay);
	}

	/// <summary>
	/// Called when target pitch is changed.
	/// </summary>
	/// <param name="targetPitch"> A target pitch in semitone. </param>
	[UsedImplicitly]
	public void OnTargetPitchChanged(int targetPitch)
	{
		var noteName = ChordService.NoteNameForPitch(targetPitch);
		// Only the first character is shown as the note letter; the sharp is shown by the separate
		// text.
		note.text = noteName.Substring(0, 1);
		if (octave != null) octave.text = $"{OctaveForPitch(targetPitch)}";
		sharp.gameObject.SetActive(noteName.EndsWith("#"));
	}

	/// <summary>
	/// Called when the pitch difference changes.
	/// </summary>
	/// <param name="offset"></param>
	[UsedImplicitly]
	public void OnTuneOffsetChanged(float offset)
	{
		var eulerAngles = needle.transform.eulerAngles;
		if (offset < -0.5)
		{
			needle.transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, 75.0f);
			needle.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		else if (offset > 0.5)
		{
			needle.transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, -75.0f);
			needle.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		}
		else
		{
			// Offset × 100 gives cents, and the step is 3 cents to 4.5°. For example, 0.1 gives
			// (10 + 1.5) / 3 = 3.83, floored to 3, then ×3 = 9, then ×1.5 = 13.5, so z = −13.5.
			// Sharp notes turn the needle negatively. Offsets beyond ±0.5, float.MaxValue
			// included, pin it at ±75° and dim it.
			needle.transform.eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, -(Mathf.FloorToInt((offset * 100 + 1.5f) / 3) * 3)*1.5f);
			needle.color = Color.white;
		}

		// The comparison is strict, so exactly 0.05 shows as out of tune here.
		if (Mathf.Abs(offset) < 0.05f)
		{
			note.color = inTuneColor;
			sharp.color = inTuneColor;
			if (octave != null) octave.color = inTuneColor;
		}
		else
		{
			note.color = outTuneColor;
			sharp.color = outTuneColor;
			if (octave != null) octave.color = outTuneColor;
		}
	}

	/// <summary>
	/// Returns octave number of the pitch.
	/// </summary>
	/// <param name="pitch"> Pitch in semitone. </param>
	/// <returns> An ingeter octave number. </returns>
	private static int OctaveForPitch(int pitch)
	{
		// Integer division runs first. For example, 60 / 12 = 5, minus 1 gives octave 4, and 71
		// also gives 4.
		return Mathf.FloorToInt(pitch/12) - 1;
	}
}
