/*
 * Mirrors the stored "fretboard_enabled" setting onto the fretboard container, and draws a chord
 * on the fretboard and an optional symbol overlay. The setting is read at start and then followed
 * through the profile's change event, which is dropped on destroy. SetChord(null) clears and hides
 * what SetChord(chord) shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class FretboardController : MonoBehaviour
{
	public Fretboard fretboard;

	public GameObject fretboardContainer;
	
	void Start()
	{
		fretboardContainer.SetActive(PlayerProfile.GetBool("fretboard_enabled", true));
		fretboardEnabled = PlayerProfile.GetBool("fretboard_enabled", true);
		// The event table is reached through the class, so it outlives this component. The
		// matching removal in OnDestroy stops callbacks into a destroyed controller.
		PlayerProfile.nameToUpdateEvent["fretboard_enabled"] += OnFretboardEnabledChanged;
	}

	private void OnFretboardEnabledChanged(string name, int value)
	{
		// The profile reports booleans as ints, and only 1 counts as enabled.
		fretboardContainer.SetActive(value == 1);
		// The cached flag decides whether SetChord may reveal the overlay.
		fretboardEnabled = value == 1;
	}

	void OnDestroy()
	{
		PlayerProfile.nameToUpdateEvent["fretboard_enabled"] -= OnFretboardEnabledChanged;
	}
	
	public bool useChordOverlay;
	private bool fretboardEnabled;
	public GameObject chordOverlay;
	public Image chordOverlayImage;
	/// <summary>
	/// Toggles the chordOverlay object, which is separate from the image SetChord shows and hides.
	/// A missing overlay is ignored.
	/// </summary>
	public void HideChordOverlay(bool hidden)
	{
		if(chordOverlay != null)
			chordOverlay.SetActive(!hidden);
	}
	public void SetChord(string chord)
	{
		if(chord == null)
		{
			if(fretboard.gameObject.activeInHierarchy)
			{
				fretboard.ResetTarget();
				// During onboarding, an empty chord also dims the board, and a new chord undims it
				// below.
				if(Onboard.isBoarding)
				{
					fretboard.DimFretboard(true);
				}
			}
			if(useChordOverlay && chordOverlayImage.gameObject.activeSelf)
			{
				chordOverlayImage.gameObject.SetActive(false);
				// The image's parent is hidden together with the image, so no empty backing stays
				// on screen.
				chordOverlayImage.transform.parent.gameObject.SetActive(false);
			}
		}
		else
		{
			if(fretboard.gameObject.activeInHierarchy)
			{
				fretboard.DimFretboard(false);
				// Each string gets its fret and finger from the current chord level, so the same
				// chord can draw differently at another level.
				for(int i = 0; i < ChordService.StringCount; ++i)
				{
					var fretIndex = ChordService.FretIndex(chord, i, GuitarDiaryManager.Instance().GetCurrentChordLevel());
					var fingerIndex = ChordService.FingerIndex(chord, i, GuitarDiaryManager.Instance().GetCurrentChordLevel());
					fretboard.SetTargetFret(fretIndex, i);
					fretboard.SetTargetFinger(fingerIndex, i);
					fretboard.SetChordColor(ChordMediaManager.GetColorForChord(chord));
				}
			}
			
			if(useChordOverlay)
			{
				// The overlay is only revealed while the fretboard setting is on. The sprite below
				// is still refreshed while it is hidden.
				if(fretboardEnabled && !chordOverlayImage.gameObject.activeSelf)
				{
					chordOverlayImage.gameObject.SetActive(true);
					chordOverlayImage.transform.parent.gameObject.SetActive(true);
				}
				chordOverlayImage.sprite = ChordMediaManager.ChordSymbolForChord(chord);
			}
		}
	}
	
	public void FlashChord()
	{
		if(fretboard.gameObject.activeInHierarchy)
			fretboard.FlashTarget();
	}
	
}
