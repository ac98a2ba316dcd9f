/*
 * Builds a piano keyboard of KeyboardButton objects inside a container for an inclusive pitch
 * range, and exposes per-pitch display setters. SetPitchRange tears down the old keys and rebuilds
 * them. Ivory keys split the width evenly, and each ebony is placed from the count of ivories
 * before it. Button presses are relayed as onTriggerNote and onReleaseNote with the pitch. Ebony
 * pitches just outside the range get extra edge ebonies, which are drawn but never mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Keyboard : MonoBehaviour
{
	/// <summary>
	/// Ebony size as a fraction of one ivory's width and of the container's height: 0.5875 and
	/// 0.55.
	/// </summary>
	private const float EbonyWidth = 11.75f / 20f;
	private const float EbonyHeight = 11f / 20f;

	[SerializeField]
	protected RectTransform container;
	
	[SerializeField]
	private GameObject ebonyPrefab;

	[SerializeField]
	private GameObject[] ivoryPrefabs;

	[SerializeField]
	private bool interactable = true;

	[SerializeField]
	private int pitchMin = 60;

	/// <summary>
	/// Horizontal offsets, in ivory widths, cycled by ebony index when placing ebonies.
	/// </summary>
	private float[] ebonyPositions = new float[] { 0.58f, 0.8f, 0.5f, 0.7f, 0.9f };

	[SerializeField]
	private int pitchMax = 72;

	public UnityEventWithInt onTriggerNote;
	
	public UnityEventWithInt onReleaseNote;

	private Dictionary<int, KeyboardButton> pitchToButton;

	private RectTransform[] ebonies;
	
	private RectTransform[] ivories;

	private List<RectTransform> edgeEbonies = new List<RectTransform>();

	public int PitchMin
	{
		get
		{
			return pitchMin;
		}
		private set
		{
			pitchMin = value;
		}
	}

	public int PitchMax
	{
		get
		{
			return pitchMax;
		}
		private set
		{
			pitchMax = value;
		}
	}

	/// <summary>
	/// A null map means no keys exist, and DestroyKeys sets it back to null.
	/// </summary>
	private bool HasKeys
	{
		get
		{
			return pitchToButton != null;
		}
	}

	public bool Interactable
	{
		get
		{
			return interactable;
		}
		set
		{
			interactable = value;

			// This loop needs keys to exist.
			foreach(KeyboardButton button in pitchToButton.Values)
			{
				button.interactable = interactable;
			}
		}
	}

	private void Awake()
	{
		if(!HasKeys || transform.hasChanged)
		{
			SetPitchRange(pitchMin, pitchMax);
		}
	}

	public void SetPitchRange(int min, int max)
	{
		PitchMin = min;
		PitchMax = max;

		CreateKeys();
	}

	private void CreateKeys()
	{
		if(HasKeys)
		{
			DestroyKeys();
		}

		// Each pitch gets an index within its own kind. The counters end as the two array sizes:
		// for example, 8 ivory and 5 ebony pitches give indices 0 to 7 and 0 to 4.
		var pitchToIndex = new Dictionary<int, int>();
		var ebonyIndex = 0;
		var ivoryIndex = 0;

		for(var pitch = PitchMin; pitch <= PitchMax; pitch++)
		{
			pitchToIndex[pitch] = IsEbony(pitch) ? ebonyIndex++ : ivoryIndex++;
		}

		ebonies = new RectTransform[ebonyIndex];
		ivories = new RectTransform[ivoryIndex];

		pitchToButton = new Dictionary<int, KeyboardButton>();
        
	    var width = container.rect.width;
		var height = container.rect.height;

		for(var i = 0; i < ivoryIndex; i++)
		{
			ivories[i] = CreateIvory(i, ivoryIndex);
		}

		var eI = 0;
		var iI = 0;
		// iI counts the ivories already passed, which places each ebony relative to the ivory on
		// its left.
		for(var pitch = PitchMin; pitch <= PitchMax; pitch++)
		{
			if(IsEbony(pitch))
			{
				ebonies[eI] = CreateEbony(eI, iI, ivoryIndex);
				eI++;
			}
			else
			{
				iI++;
			}
		}

		for(var pitch = PitchMin; pitch <= PitchMax; pitch++)
		{
			// The two lookups go through the same index map, so each pitch finds the key created
			// for it.
			var button = (IsEbony(pitch) ? ebonies[pitchToIndex[pitch]] : ivories[pitchToIndex[pitch]]).GetComponent<KeyboardButton>();

			button.id = pitch;
			button.label.text = pitch == 60 ? "C" : string.Empty;

			// The button is declared inside the loop, so each lambda captures its own key and
			// reports that key's pitch.
			button.onKeyPressed.AddListener(() => onTriggerNote.Invoke(button.id));
			button.onKeyReleased.AddListener(() => onReleaseNote.Invoke(button.id));
			button.interactable = Interactable;

			pitchToButton[pitch] = button;
		}

		// Edge ebonies fill a gap at either end when the neighbouring pitch is ebony. They get no
		// id, label or listeners and aren't in pitchToButton.
		if(IsEbony(PitchMin - 1))
		{
			edgeEbonies.Add(CreateEbony(-1, 0, ivoryIndex));
		}

		if(IsEbony(PitchMax + 1))
		{
			edgeEbonies.Add(CreateEbony(ebonyIndex, ivoryIndex, ivoryIndex));
		}
	}

	private void DestroyKeys()
	{
		for(var i = 0; i < ivories.Length; i++)
		{
			// DestroyImmediate removes the objects now, so the rebuild that follows doesn't
			// overlap the old keys.
			DestroyImmediate(ivories[i].gameObject);
		}

		for(var i = 0; i < ebonies.Length; i++)
		{
			DestroyImmediate(ebonies[i].gameObject);
		}
		
		for(var i = 0; i < edgeEbonies.Count; i++)
		{
			DestroyImmediate(edgeEbonies[i].gameObject);
		}

		edgeEbonies.Clear();
		pitchToButton = null;
		ebonies = null;
		ivories = null;
	}

	private RectTransform CreateIvory(int ivoryIndex, int ivoryCount)
	{
		var width = container.rect.width;
		var height = container.rect.height;
		var ivory = Instantiate(ivoryPrefabs[ivoryIndex % ivoryPrefabs.Length]).GetComponent<RectTransform>();

		ivory.gameObject.name = string.Format("Ivory {0}", ivoryIndex);
		ivory.SetParent(container, false);
		// Keys split the width evenly with a top-centre pivot. With a width of 800 and 8 keys,
		// each is 100 wide and key 0 sits at x = 50.
		ivory.sizeDelta = new Vector2(width / ivoryCount, height);
		ivory.pivot = new Vector2(0.5f, 1.0f);
		ivory.localPosition = new Vector2(width * (ivoryIndex + 0.5f) / ivoryCount, 0.0f);

		return ivory;
	}

	private RectTransform CreateEbony(int ebonyIndex, int ivoryIndex, int ivoryCount)
	{
		var width = container.rect.width;
		var height = container.rect.height;
		var ivoryWidth = width / ivoryCount;

		var ebony = Instantiate(ebonyPrefab).GetComponent<RectTransform>();

		ebony.gameObject.name = string.Format("Ebony {0}", ebonyIndex);
		ebony.SetParent(container, false);
		ebony.sizeDelta = new Vector2(EbonyWidth * width / ivoryCount, EbonyHeight * height);
		ebony.pivot = new Vector2(0.5f, 1.0f);
		// x = (ivoryIndex - 1 + offset + 0.29375) * ivoryWidth + 1. For the first ebony after one
		// ivory of width 100 this gives 88.375. The double modulo keeps index -1 valid: ((-1 % 5)
		// + 5) % 5 = 4, which picks offset 0.9.
		ebony.localPosition = new Vector2((ivoryIndex - 1 + ebonyPositions[((ebonyIndex % ebonyPositions.Length) + ebonyPositions.Length) % ebonyPositions.Length] + EbonyWidth / 2f) * (ivoryWidth) + 1f, 0.0f);
		
		return ebony;
	}

	public static bool IsEbony(int pitch)
	{
		// A pitch is ebony exactly when its note name from ChordService contains "#".
		return ChordService.NoteNameForPitch(pitch).Contains("#");
	}

	/// <summary>
	/// The pitch setters below look pitches up directly, so a pitch outside the built range throws.
	/// </summary>
	public RectTransform TransformForPitch(int pitch)
	{
		return pitchToButton[pitch].GetComponent<RectTransform>();
	}

	public void SetLabelForPitch(int pitch, string label)
	{
		pitchToButton[pitch].label.text = label;
	}

	public void SetColorForPitch(int pitch, Color color)
	{
		pitchToButton[pitch].Color = color;
	}

	public void SetColorIntensityForPitch(int pitch, float intensity)
	{
		pitchToButton[pitch].ColorIntensity = intensity;
	}

	public void SetProgressColorIntensityForPitch(int pitch, float intensity)
	{
		pitchToButton[pitch].ProgressColorIntensity = intensity;
	}

	public void SetProgressColorForPitch(int pitch, Color color)
	{
		pitchToButton[pitch].ProgressColor = color;
	}

	public void SetProgressForPitch(int pitch, float progress)
	{
		pitchToButton[pitch].ProgressAmount = progress;
	}

	public void FlashCorrectForPitch(int pitch)
	{
		pitchToButton[pitch].DisplayCorrect();
	}

	public void FlashIncorrectForPitch(int pitch)
	{
		pitchToButton[pitch].DisplayIncorrect();
	}

	public void FlashTimingForPitch(int pitch)
	{
		pitchToButton[pitch].DisplayTiming();
	}

	/// <summary>
	/// Clears colour and progress intensity for every built pitch. Labels and colours are kept.
	/// </summary>
	public void Reset()
	{
		if(HasKeys && pitchToButton.Count > 0)
		{
			for(var i = PitchMin; i <= PitchMax; i++)
			{
				pitchToButton[i].ColorIntensity = 0;
				pitchToButton[i].ProgressColorIntensity = 0;
			}
		}
	}
}
