using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A component that displays an abstract representation of the guitar fretboard. 
/// The fretboard's target and actual states can be set, and it can display both simultaneously. 
/// This is primarily used for chord tutorial and tab-playing.
/// </summary>
public class Fretboard : MonoBehaviour
{
    // Used by a lot of legacy logic to mute strings without setting TargetFretPosition
	public const int MutedStringFretIndex = -1;

	// Finger index to display by default for the open string
	public const int OpenStringFingerIndex = 0;

	// Sprite set to the guitar string indicators.
	public Sprite targetFretPositionSprite;
    public Sprite targetFretPositionOpenSprite;

	// Also set to the guitar string indicators, but only when displaying a correct string state.
	public Sprite correctFretPositionSprite;

	// Also set to the guitar string indicators, but only when displaying an incorrect string state.
	public Sprite incorrectFretPositionSprite;

	// Prefab for the target string's indicators.
	public GameObject targetPrefab;

	// Background image for the fretboard itself.
	public Image background;

	public CanvasGroup canvasGroup;

	public bool ShowGizmos = false;

	// Object that positions the string indicators based on set parameters.
	public IndicatorPositioner positionerHelper;

	// References to the per-string indicators.
	public Text[] labels;
	public Image[] strings;

	private GameObject[] targetIndicators;
	private GameObject[] stateIndicators;

	// States of the target indicators.
	private int[] targetFretPosition;
	private int[] currentFretPosition;
	private int[] targetFingerIndex;
    public float indicatorSize = 1.0f;
    public bool EnableOpenStringTargetDisplay = true;

	// Used to update the label color from outside the object
	private Color labelColor = Color.white;
	public Color LabelColor
	{
		get { return labelColor; }
		set { 
			needsLayout = needsLayout || (value != labelColor);
			labelColor = value; }
	}

	// used to make original string
	private Color stringBaseColor = Color.white;

	// Used to update the target indicator color from outside the object
	private Color targetIndicatorColor = Color.white;
	public Color TargetIndicatorColor
	{
		get { return targetIndicatorColor; }
		set { 
			needsLayout = needsLayout || (value != targetIndicatorColor);
			targetIndicatorColor = value; }
	}
	
	// Does this fretboard need layout updates.
	private bool needsLayout;
	
	private RectTransform rectTransform;

	// Returns the amount of strings on the whole fretboard
	private static int StringCount
	{
		get
		{
			return ChordService.StringCount;
		}
	}

	// Instantiate all the indicators of this fretboard.
	void Awake()
	{
		targetIndicators = new GameObject[StringCount];
		stateIndicators = new GameObject[StringCount];

		targetFretPosition = new int[StringCount];
		currentFretPosition = new int[StringCount];
		targetFingerIndex = new int[StringCount];

        // save the original string color from the editor.
        stringBaseColor = strings[0].color;

		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			targetFretPosition[stringIndex] = MutedStringFretIndex;
			currentFretPosition[stringIndex] = MutedStringFretIndex;
			targetFingerIndex[stringIndex] = OpenStringFingerIndex;
		}
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			targetIndicators[stringIndex] = CreateIndicator(targetPrefab);
			targetIndicators[stringIndex].name = "Target indicator " + stringIndex;
		}
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			stateIndicators[stringIndex] = CreateIndicator();
			stateIndicators[stringIndex].name = "State indicator " + stringIndex;
		}
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			labels[stringIndex].fontSize = DevicePolicy.IsIpad ? 28 : 23;
		}
	}

	void Start()
	{
		rectTransform = gameObject.GetComponent<RectTransform>();

		if (targetFretPositionSprite != null)
		{
			SetTargetFretPositionSprite(targetFretPositionSprite);
		}
        _canvasScaler = GetComponentInParent<UnityEngine.UI.CanvasScaler>();
        rectTransform.sizeDelta = DevicePolicy.ScaleForDevice(rectTransform.sizeDelta);
	}
	
	void Update()
	{
		if (needsLayout) {
			UpdateLayout ();
		}
	}

    // set need layout to true to update the indicators
	private void OnRectTransformDimensionsChange()
	{
		needsLayout = true;
	}

	// Sets which fret the target is to, for one string.
	public void SetTargetFret(int fretIndex, int stringIndex)
	{
		targetFretPosition[stringIndex] = fretIndex;
		needsLayout = true;
	}

    // used to color the chord according to the incoming feedback
    public void SetChordColor(Color c)
    {
        targetIndicatorColor = c;
        needsLayout = true;
    }

	// Sets which fret is filled in by the user, for one string.
	public void SetCurrentFret(int fretIndex, int stringIndex)
	{
		currentFretPosition[stringIndex] = fretIndex;
		needsLayout = true;
	}

	// Sets which finger should be displayed, for one string.
	public void SetTargetFinger(int fingerIndex, int stringIndex)
	{
		targetFingerIndex[stringIndex] = fingerIndex;
		needsLayout = true;
	}

	// Forces the fretboard to update its layouts.
	public void Refresh()
	{
		needsLayout = true;
	}

	// Sets the display sprite for the target fret position indicator. 
	public void SetTargetFretPositionSprite(Sprite sprite)
	{
		targetFretPositionSprite = sprite;
		foreach (var t in targetIndicators)
		{
			 t.GetComponent<Image>().sprite = sprite;
		}
	}

	// Sets the display sprite for the correct state string indicators.
	public void SetCorrectFretPositionSprite(Sprite sprite)
	{
		correctFretPositionSprite = sprite;
		needsLayout = true;
	}

	// Sets the display sprite for the incorrect state string indicators.
	public void SetIncorrectFretPositionSprite(Sprite sprite)
	{
		incorrectFretPositionSprite = sprite;
		needsLayout = true;
	}

	// Clear all target strings
	public void ResetTarget()
	{
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			SetTargetFret(MutedStringFretIndex, stringIndex);
			SetTargetFinger(OpenStringFingerIndex, stringIndex);
		}
	}

	// sets the chordfretboard to appear dimmed
	public void DimFretboard(bool dimmed)
	{
		if (dimmed) {
			canvasGroup.alpha = 0.4f;
		} else {
			canvasGroup.alpha = 1.0f;
		}
	}

	// Flashes the target indicators of all strings that are not muted
	public void FlashTarget()
	{
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			if (targetFretPosition[stringIndex] != MutedStringFretIndex)
			{
				targetIndicators[stringIndex].GetComponent<Animator>()
					.SetTrigger("Flash");
			}
		}
	}
	
	// Clear all indicators and set the state to the guitar's rest state
	public void ResetState()
	{
		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			SetCurrentFret(MutedStringFretIndex, stringIndex);
		}
	}

	// Is invoked by setting the flag 'needsLayout' to true.
	// Updates layout of the fretboard to reflect the set variables.
	private void UpdateLayout()
	{
        // this specifies the size of the circle.
        var width = Width;
        var openFretSizeNormalized = 0.06f * indicatorSize * width;
		var fretSizeNormalized = 0.075f * indicatorSize * width;

		positionerHelper.SetHeightRatio(HeightRatio);

		for (int stringIndex = 0; stringIndex < StringCount; stringIndex++)
		{
			var targetIndicator = targetIndicators[stringIndex];
			var targetPosition = targetFretPosition[stringIndex];
			targetIndicator.SetActive(targetPosition != MutedStringFretIndex);
			var isOpenString = targetPosition == 0;
			if (targetIndicator.activeSelf)
			{
				targetIndicator.GetComponent<Image>().sprite = isOpenString ? targetFretPositionOpenSprite : targetFretPositionSprite;
                var outline = targetIndicator.GetComponent<Outline>();
                if (outline != null)
                {
                    outline.enabled = !isOpenString;
                }

				// +1 if magic fingers and not open string
				var capoTargetOffset = (CapoTool.IsEnabledAndActive() && !isOpenString) ? 1 : 0; 
				
				var targetSize = isOpenString ? openFretSizeNormalized : fretSizeNormalized;
				targetIndicator.GetComponent<RectTransform>().sizeDelta = new Vector2(targetSize, targetSize);
				targetIndicator.transform.position = IndicatorPosition(targetPosition + capoTargetOffset, stringIndex);
				targetIndicator.GetComponent<Image>().color = isOpenString ? labelColor : targetIndicatorColor;
                targetIndicator.SetActive(isOpenString == false || EnableOpenStringTargetDisplay == true);
			}

			var stateIndicator = stateIndicators[stringIndex];
			var currentPosition = currentFretPosition[stringIndex];
			stateIndicator.SetActive(currentPosition != MutedStringFretIndex && currentPosition != 0);
			if (stateIndicator.activeSelf)
			{
				stateIndicator.GetComponent<Image>().sprite = currentPosition == targetPosition ? correctFretPositionSprite : incorrectFretPositionSprite;
				stateIndicator.GetComponent<Image>().color = currentPosition == targetPosition ? Color.green : Color.red;
				stateIndicator.transform.position = IndicatorPosition(currentPosition, stringIndex);
				stateIndicator.GetComponent<RectTransform>().sizeDelta = new Vector2(fretSizeNormalized, fretSizeNormalized);
			}

			var label = labels[stringIndex];
			var targetFinger = targetFingerIndex[stringIndex];
			if (targetPosition == MutedStringFretIndex)
			{
				label.text = "X";
				label.gameObject.SetActive(true);
			}
			else
			{
				if (targetFinger != OpenStringFingerIndex)
				{
					label.text = string.Format("{0}", targetFinger);
					label.gameObject.SetActive(true);
				}
				else
				{
					label.text = "  ";
					label.gameObject.SetActive(true);
				}
			}
			label.color = LabelColor;
			label.transform.position = IndicatorPosition(OpenStringFingerIndex, stringIndex);
			strings[stringIndex].color = targetPosition != MutedStringFretIndex ? stringBaseColor : Color.grey;
		}
		
		needsLayout = false;
	}
	
	// Returns the screen position for the indicator on given string and fret index.
	private Vector2 IndicatorPosition(int fretIndex, int stringIndex)
	{
		var pos = positionerHelper.GetIndicatorPosition(fretIndex, stringIndex);
		return pos;
	}
	
	// Creates an indicator at the center of the fretboard area.
	private GameObject CreateIndicator()
	{
		var indicator = new GameObject();
		indicator.AddComponent<Image>();
		var rect = indicator.GetComponent<RectTransform>();
		rect.SetParent(gameObject.transform);
		rect.localPosition = new Vector3(0, 0, 0);
		rect.localScale = new Vector3(1, 1, 1);
		indicator.SetActive(false);
		rect.sizeDelta = new Vector2(20, 20);
		return indicator;
	}
	
	// Creates an indicator at the center of the fretboard area.
	private GameObject CreateIndicator(GameObject prefab)
	{
		var indicator = Instantiate(prefab);
		var rect = indicator.GetComponent<RectTransform>();
		rect.SetParent(gameObject.transform);
		rect.localPosition = new Vector3(0, 0, 0);
		rect.localScale = new Vector3(1, 1, 1);
		indicator.SetActive(false);
		rect.sizeDelta = new Vector2(20, 20);
		return indicator;
	}

    private UnityEngine.UI.CanvasScaler _canvasScaler;

	// The actual width of the fretboard in screen space.
	private float Width
	{
		get
		{
			return rectTransform != null ? rectTransform.rect.width : 0;
		}
	}
	
	// The actual height of the fretboard in screen space.
	private float Height
	{
		get
		{
			return rectTransform != null ? rectTransform.rect.height : 0;
		}
	}

    private float HeightRatio
    {
        get
        {
			return Camera.main.pixelRect.size.y / _canvasScaler.referenceResolution.y;
        }
    }

	// Helper class used to position the string indicators.
	[System.Serializable]
	public class IndicatorPositioner
	{
		public RectTransform parentRect;

		[Range(-1f, 1f)]
		[Tooltip("Horizontal offset from center")]
		public float horOffset;

		public int frets = 4;

		[Tooltip("Only even positive numbers")]
		public int strings = 4;

		[Range(0f, 1f)]
		[Space]
		[Tooltip("Vertical offset from top")]
		public float verOffset = 0.5f;

		[Range(0f, 1f)]
		[Tooltip("Distance from top")]
		public float distanceFromTop = 20f;

		[Range(0f, 1f)]
		[Tooltip("Top fret width")]
		public float topFretWidth = 10f;

		[Range(0f, 1f)]
		[Tooltip("Bottom fret width")]
		public float bottomFretWidth = 15f;

		private float _width;
		private float _height;
		private float _adjustedHOffset;
		private float _adjustedVOffset;
		private float _adjustedDistanceFromTop;
		private float _adjustedTopFretWidth;
		private float _adjustedBottomFretWidth;
		private float _heightRatio;

		[Range(-0.5f, 0.5f)]
		[Tooltip("Open fret horizontal offset from center")]
		public float _ofHOffset;

		[Space]
		[Range(-0.5f, 1f)]
		[Tooltip("Open fret vertical offset from top")]
		public float _ofVOffset;

		[Range(0f, 1f)]
		[Tooltip("Open fret width")]
		public float _ofWidth;

		private float _adjustedOFWidth;
		private float _adjustedOFHOffset;
		private float _adjustedOFVOffset;

		public float GetRectWidth()
		{
			var pos = new Vector3[4];
			parentRect.GetWorldCorners(pos);
			var x = new Vector2(pos[0].x, pos[0].x);

			foreach (var p in pos)
			{
				x.x = Mathf.Min(x.x, p.x);
				x.y = Mathf.Max(x.y, p.x);
			}

			_width = x.y - x.x;
			return _width;
		}

		public void SetHeightRatio(float heightRatio)
		{
			_width = GetRectWidth();
			_height = parentRect.rect.height * heightRatio;
			_adjustedHOffset = horOffset * _width;
			_adjustedVOffset = verOffset * _height;
			_adjustedDistanceFromTop = distanceFromTop * _height;
			_adjustedTopFretWidth = topFretWidth * _width;
			_adjustedBottomFretWidth = bottomFretWidth * _width;
			_adjustedOFWidth = _ofWidth * _width;
			_adjustedOFHOffset = _ofHOffset * _width;
			_adjustedOFVOffset = _ofVOffset * _height;
			_heightRatio = heightRatio;
		}

        public Vector3 GetStringPositionAndAngle(int stringIndex)
        {
            var a = GetIndicatorPosition(1, stringIndex);
            var b = GetIndicatorPosition(frets - 1, stringIndex);
            var c = (a + b) * 0.5f;
            var angle = Vector2.Angle(Vector2.right, a - c);
            return new Vector3(c.x, c.y, angle);
        }

		// Matrix to return interpolated position values for an indicator with given indices.
		public Vector2 GetIndicatorPosition(int fretIndex, int stringIndex)
		{
			if (frets <= 1 || strings <= 1 || strings % 2 != 0)
			{
				Debug.LogError("Invalid number of strings or frets!");
				return Vector2.zero;
			}

			// Open fret
			if (fretIndex == 0)
			{
				var ofStart = (Vector2)(parentRect.position + new Vector3(_adjustedOFHOffset, parentRect.rect.yMax * _heightRatio - _adjustedOFVOffset, 0));
				var ofOffsetUnit = _adjustedOFWidth / (strings - 1);
				float ofX = (strings - 1 - stringIndex - strings / 2) + 0.5f;
				float ofXOffset = ofOffsetUnit * ofX;
				
				return ofStart + new Vector2(ofXOffset, 0);
			}

			var topLeftFretStart = (Vector2)(parentRect.position + new Vector3(_adjustedHOffset, parentRect.rect.yMax * _heightRatio - _adjustedVOffset, 0));
			
			var currentFretWidth = Mathf.Lerp(_adjustedTopFretWidth, _adjustedBottomFretWidth, (fretIndex - 1) / (frets - 1f));

			var xOffsetUnit = currentFretWidth / (strings - 1);
			var yOffsetUnit = Mathf.Lerp(0, _adjustedDistanceFromTop, (fretIndex - 1) / (frets - 1f));
			
			float x = (strings - 1 - stringIndex - strings / 2) + 0.5f;
			float xOffset = xOffsetUnit * x;
			float yOffset = yOffsetUnit;
			
			return topLeftFretStart + new Vector2(xOffset, -yOffset);
		}
	}
}
