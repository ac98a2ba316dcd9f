/*
 * Marks one chart value with a UI Image. Initialize stores the x,y location, clamps the z weight
 * to 10–200 to set the RectTransform's width and height, and enables the child Text only for a
 * non-empty label. Size scales the content and detail images, and scales the selection image four
 * times larger. Selected shows or hides the selection image's object.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Image))]
public class DataPoint : MonoBehaviour
{
	[SerializeField]
	private Image _contentImage;
	[SerializeField]
	private Image _detailImage;
	[SerializeField]
	private Image _selectionImage;

	Text _text;
	Vector2 _givenLocation;
	float _givenSize;
	PositioningStyle _positioningType;

	bool selected;
	float size = 1;

	/// <summary>
	/// If none was assigned in the Inspector, this falls back to the Image on this object, which
	/// RequireComponent ensures exists.
	/// </summary>
	Image ContentImage
	{
		get
		{
			if (_contentImage == null)
			{
				_contentImage = GetComponent<Image>();
			}
			return _contentImage;
		}
	}

	/// <summary>
	/// This has no fallback, so Size and DetailImageColor need it assigned in the Inspector.
	/// </summary>
	Image DetailImage
	{
		get
		{
			return _detailImage;
		}
	}

	/// <summary>
	/// Selected and Size need this assigned, because there is no fallback to another component.
	/// </summary>
	Image SelectionImage
	{
		get 
		{
			return _selectionImage;
		}
	}

	public bool Selected
	{
		get
		{
			return selected;
		}
		set
		{
			selected = value;
			SelectionImage.gameObject.SetActive(selected);
		}
	}

	public float Size
	{
		get
		{
			return size;
		}
		set
		{
			size = value;
			ContentImage.gameObject.GetComponent<RectTransform>().localScale = new Vector2(size, size);
			DetailImage.gameObject.GetComponent<RectTransform>().localScale = new Vector2(size, size);
			// The selection image is scaled to four times the size, so Size 1.5 gives it a
			// localScale of (6, 6).
			SelectionImage.gameObject.GetComponent<RectTransform>().localScale = new Vector2(4 * size, 4 * size);
		}
	}


	public Color ContentImageColor
	{
		get
		{
			return ContentImage.color;
		}
		set
		{
			ContentImage.color = value;
		}
	}
	
	public Color DetailImageColor
	{
		get
		{
			return DetailImage.color;
		}
		set
		{
			DetailImage.color = value;
		}
	}

	public Color SelectionImageColor
	{
		get 
		{
			return SelectionImage.color;
		}
		set 
		{
			SelectionImage.color = value;
		}
	}


	/// <summary>
	/// Initialize reads _text, so Awake must have run before Initialize is called.
	/// </summary>
	void Awake()
	{
		// grab the text component just for this object so we can update it later
		_text = GetComponentInChildren<Text>();
		_givenLocation = Vector2.zero;
		_givenSize = 0f;
	}

	public void Initialize(Vector3 init, Color markColor, string label = null)
	{
		// init : contains x,y,z coordinates of the mark, x,y are the location,
		//        z is the "weight" of data point
		Location = init;
		// A weight outside the range is clamped: z = 5 gives a 10x10 box, and z = 350 gives a
		// 200x200 box.
		_givenSize = Mathf.Clamp(init.z, 10, 200);

		// calculate the size based on z coordinate
		var r = GetComponent<RectTransform>();
		r.sizeDelta = Vector2.one * _givenSize;

		_text.enabled = !string.IsNullOrEmpty(label);
		_text.text = _text.enabled ? label : string.Empty;
	}

	public Vector2 Location
	{
		get
		{
			return _givenLocation;
		}
		// This only records the value and does not move the transform.
		set
		{
			_givenLocation = value;
		}
	}

	public PositioningStyle Style
	{
		get
		{
			return _positioningType;
		}
		set
		{
			_positioningType = value;
		}
	}
}
