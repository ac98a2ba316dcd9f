/*
 * Draws one measure of guitar tablature from a FingerPickingConfiguration and animates it against
 * the playback position of the shared audio session. Setting Configuration rebuilds the grid of
 * TabulatureElement cells and fills it from the notes. While audio runs, Update moves a play
 * indicator across the measure each frame and colors the six string bars by the fingering in the
 * current cell. It also starts a fading highlight when a new cell is reached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FingerPickingDisplay : MonoBehaviour
{
	private const int StringCount = 6;

	[Header("Finger colors")]
	[SerializeField]
	private Color thumb;
	[SerializeField]
	private Color index;
	[SerializeField]
	private Color middle;
	[SerializeField]
	private Color ring;

	[Header("Layout containers")]
	[SerializeField]
	private RectTransform tabulatureArea;
	[SerializeField]
	private Transform tabParent;

	[Header("Tabulature element prefab")]
	[SerializeField]
	private GameObject tabElement;

	[Header("Animation components")]
	[SerializeField]
	private RectTransform playIndicator;
	[SerializeField]
	private Image[] stringRepresentation;

	private TabulatureElement[] tabulatureElements;

	private float position;
	private int previousNoteIndex;
	private FingerPickingConfiguration configuration;

	public FingerPickingConfiguration Configuration {
		get { return configuration; }
		set
		{
			configuration = value;
			Setup ();
		}
	}

	public TimeSignature TimeSignature { get { return Configuration.timeSignature; } }
	public IEnumerable<FingerPickingNote> Notes { get { return Configuration.notes; } }
	public bool Playing { get { return FourChordsAudioSession.Instance.IsRunning; } }

	private void Update()
	{
		if (Playing)
		{
			// Only the fractional part is used, so every measure maps onto the same grid, and
			// negative positions are clamped to the start.
			position = Mathf.Max(0.0f, FourChordsAudioSession.Instance.PlaybackPosition) % 1.0f;
			playIndicator.anchoredPosition = new Vector2 (Mathf.Lerp (0.0f, tabulatureArea.rect.width, position), playIndicator.anchoredPosition.y);

			for (int i = 0; i < StringCount; ++i) {
				// The cell index is floor(position * cell count): with 8 cells and position 0.6,
				// it is cell 4.
				if (string.IsNullOrEmpty (tabulatureElements [Mathf.FloorToInt (position * tabulatureElements.Length)].strings [i].text)) {
					// There's no note played for this string at this point, leave it grey.
					stringRepresentation[i].color = Color.grey;
				} else {
					// There's a note played for this string, lets colorize it with the right representation for the fingering used.
					stringRepresentation[i].color = ColorForFinger(tabulatureElements[Mathf.FloorToInt(position * tabulatureElements.Length)].fingerings[i]);

					// Is this a new note we're playing?
					if (Mathf.FloorToInt (position * tabulatureElements.Length) != previousNoteIndex) {
						StartCoroutine ("PickEffect", tabulatureElements [Mathf.FloorToInt (position * tabulatureElements.Length)].strings [i].transform.parent.Find("Highlight").GetComponent<Image>());
						previousNoteIndex = Mathf.FloorToInt (position * tabulatureElements.Length);
					}

				}
			}
		}
	}

	void Setup()
	{
		foreach (Transform child in tabParent.transform) {
			// DestroyObject is deferred, so the old cells remain until the frame ends while the
			// new ones are added.
			GameObject.DestroyObject(child.gameObject);
		}

		// One cell per eighth note of the measure: 4/4 gives 8 cells, 3/4 gives 6 and 6/8 gives 6.
		tabulatureElements = new TabulatureElement[8 * TimeSignature.beats / TimeSignature.type];
		for (int i = 0; i < tabulatureElements.Length; i++) {
			tabulatureElements [i] = Instantiate (tabElement, this.tabParent).GetComponent<TabulatureElement> ();
			tabulatureElements[i].Init();
		}

		int index = 0;
		foreach (var item in Notes)
		{
			tabulatureElements [index].strings [item.stringIndex].text = string.Format("{0}", item.fretIndex);
			tabulatureElements [index].strings [item.stringIndex].transform.parent.gameObject.SetActive(true);

			// Add a tracking mechanism for the fingering.
			tabulatureElements[index].fingerings[item.stringIndex] = item.fingering;

			tabulatureElements[index].formatedFingeringLabel.text = item.fingering;
			tabulatureElements [index].formatedFingeringLabel.transform.parent.gameObject.GetComponent<Image> ().color = ColorForFinger (item.fingering);
			tabulatureElements [index].formatedFingeringLabel.transform.parent.parent.parent.gameObject.SetActive (true);

			// Durations are fractions of a measure, so in 4/4 a quarter note (0.25) advances 2
			// cells and an eighth note (0.125) advances 1.
			index += Mathf.FloorToInt(item.duration * tabulatureElements.Length);
		}
	}

	/// <summary>
	/// Maps the fingering labels "T", "1", "2" and "3" to the inspector colors; any other label,
	/// null included, gives white.
	/// </summary>
	private Color ColorForFinger(string finger)
	{
		switch (finger) {
		case "T":
			return thumb;
		case "1":
			return index;
		case "2":
			return this.middle;
		case "3":
			return ring;
		default: 
			return Color.white;
		}
	}

	/// <summary>
	/// Fades the highlight from full alpha by 0.05 per frame, about 20 frames, while shrinking its
	/// parent from scale 1.5 to 1. After one frame, alpha is 0.95 and scale is 1.475.
	/// </summary>
	private IEnumerator PickEffect(Image halo)
	{
		Transform scaler1 = halo.transform.parent;
		Color temp = halo.color;
		temp.a = 1.0f;
		while (temp.a > 0.0f) {
			if (halo == null) {
				// Will fail when the target object is destroyed.
				// Avoid this by validating the object.
				break;
			}

			temp.a -= 0.05f;

			if (temp.a < 0.0f)
				temp.a = 0.0f;

			halo.color = temp;
			scaler1.localScale = new Vector3 (1.0f + 0.5f * temp.a, 1.0f + 0.5f * temp.a, 1f);
			yield return null;
		}
	}
}
