/*
 * Places DataPoint marks as children of this RectTransform, and builds axis labels under two
 * separate parents whose child counts define the grid. Each mark's location becomes a local
 * position according to the current style: a grid cell in index mode, a fraction of the rect size
 * in relative mode, and the coordinates unchanged otherwise. Changing labels repositions every
 * mark and redraws the UILineRenderer on the same object through the marks, sorted left to right.
 * Changing the style discards all marks, because their locations mean something else under the new
 * style.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class DiagramInstantiator : MonoBehaviour
{
	public GameObject m_markPrefab;
	public Text m_stringPrefab;
	public Image m_spritePrefab;

	PositioningStyle m_positioningStyle;
	[SerializeField] Transform _xParent;
	[SerializeField] Transform _yParent;

	List<DataPoint> _markList;

	Vector2 _diagramDimensions;
	RectTransform _rectTransform;

	public void Awake()
	{
		_markList = new List<DataPoint>();
		_rectTransform = GetComponent<RectTransform>();
		GraphColor = Color.white;
	}

	public Vector2 DiagramDimensions
	{
		get
		{
			if (_diagramDimensions == Vector2.zero || _diagramDimensions != _rectTransform.rect.size)
			{
				_diagramDimensions = _rectTransform.rect.size;
			}

			return _diagramDimensions;
		}
	}

	/// <summary>
	/// Size of one grid cell is the rect size divided by the label count on each axis, e.g. 700x400
	/// with 7 x labels and 4 y labels gives 100x100; each axis needs at least one label.
	/// </summary>
	public Vector2 GetStepSize
	{
		get
		{
			return new Vector2(DiagramDimensions.x / _xParent.childCount, DiagramDimensions.y / _yParent.childCount);
		}
	}

	public PositioningStyle MarkPositioningStyle
	{
		get
		{
			return m_positioningStyle;
		}
			
		set
		{
			m_positioningStyle = value;
			ClearMarks();
		}
	}

	public bool AlignToLabels { get; set; }
	public bool GraphEnabled { get; set; }
	public Color GraphColor { get; set; }

	/// <summary>
	/// Only x and y of mark affect placement, since it converts to a Vector2; the full vector goes
	/// to Initialize.
	/// </summary>
	public void CreateMark(Vector3 mark, Color color, string label = null)
	{
		Vector2 position = GetMarkPosition(mark);
		GameObject go = Instantiate(m_markPrefab, transform);
		DataPoint dataPoint = go.GetComponent<DataPoint>();
		dataPoint.Style = MarkPositioningStyle;
		dataPoint.transform.localPosition = position;
		dataPoint.Initialize(mark, color, label);
		_markList.Add(dataPoint);
	}

	/// <summary>
	/// Reparents an existing object instead of instantiating the prefab, so it must already carry a
	/// DataPoint.
	/// </summary>
	public void CreateMark(GameObject go, Vector3 mark, Color color, string label = null)
	{
		Vector2 position = GetMarkPosition(mark);

		go.transform.SetParent(transform);

		DataPoint dataPoint = go.GetComponent<DataPoint>();
		dataPoint.Style = MarkPositioningStyle;
		dataPoint.transform.localPosition = position;
		dataPoint.Initialize(mark, color, label);
		_markList.Add(dataPoint);
	}

	/// <summary>
	/// The new labels replace that axis's children, and an empty list leaves the axis bare; every
	/// mark is then repositioned for the new grid, which also redraws the graph.
	/// </summary>
	public void SetLabels<T>(List<T> labels, bool horizontal = true)
	{
		DestroyChildren(horizontal ? _xParent : _yParent);

		if (labels.Count > 0)
		{
			SetupDiagram(labels, horizontal ? _xParent : _yParent);
		}

		RecalculateMarkPositions();
	}

	/// <summary>
	/// Only string, Sprite and GameObject lists produce labels; any other element type creates
	/// nothing.
	/// </summary>
	void SetupDiagram<T>(List<T> gameList, Transform parentTransform)
	{
		if (typeof(T) == typeof(string))
		{
			for (int i = 0; i < gameList.Count; i++)
			{
				Text instantiatedString = Instantiate(m_stringPrefab, parentTransform);
				instantiatedString.text = gameList[i] as string;
			}
		}

		else if (typeof(T) == typeof(Sprite))
		{
			for (int i = 0; i < gameList.Count; i++)
			{
				Image instantiatedImage = Instantiate(m_spritePrefab, parentTransform);
				instantiatedImage.sprite = gameList[i] as Sprite;
			}
		}

		else if (typeof(T) == typeof(GameObject))
		{
			for (int i = 0; i < gameList.Count; i++)
			{
				Instantiate(gameList[i] as GameObject, parentTransform);
			}
		}
	}

	Vector2 GetMarkPosition(Vector2 position)
	{
		switch (MarkPositioningStyle)
		{
			case PositioningStyle.index:
				// An empty axis would make the step size divide by zero, so one blank label per
				// empty axis stands in.
				if (_xParent.childCount == 0 || _yParent.childCount == 0)
				{
					CreateDummyLabels();
				}
				// With 100x100 cells and AlignToLabels on, location (3,2) becomes (300,200) minus
				// half a cell, which is (250,150), the centre of the third column and second row.
				position = Vector2.Scale(position, new Vector2(GetStepSize.x, GetStepSize.y)) - GetStepSize * (AlignToLabels ? 0.5f : 0.0f);
				break;

			case PositioningStyle.relative:
				if (DiagramDimensions == Vector2.zero)
				{
					Debug.LogError("RectTransform size is zero! ");
					return Vector2.zero;
				}
				// For example (0.5, 0.25) in a 700x400 rect gives (350, 100).
				position = Vector2.Scale(position, DiagramDimensions);
				break;
		}

		// Any other style, such as absolute, leaves the coordinates unchanged as the local
		// position.
		return position;
	}

	void RecalculateMarkPositions()
	{
		if (_markList.Count > 0)
		{
			for (int i = 0; i < _markList.Count; i++)
			{
				_markList[i].transform.localPosition = GetMarkPosition(_markList[i].Location);
			}
			DrawGraph();
		}
	}

	public void DrawGraph()
	{
		// When graphing is off, the line is hidden and every mark is destroyed too.
		if (GraphEnabled) //Draw
		{
			UILineRenderer graph = GetComponent<UILineRenderer>();
			graph.enabled = true;
			graph.color = GraphColor;
			graph.Points = GetAllMarkPositions();
		}
		else //Remove child
		{
			GetComponent<UILineRenderer>().enabled = false;

			for (int i = _markList.Count - 1; i >= 0; i--)
			{
				Destroy(_markList[i].gameObject);
				_markList.RemoveAt(i);
			}
		}
	}
		
	Vector2[] GetAllMarkPositions()
	{
		List<Vector2> unsorted = new List<Vector2>();

		for (int i = 0; i < _markList.Count; i++)
		{
			unsorted.Add(_markList[i].transform.localPosition);
		}
		// Orders by x, then by y, so the line runs left to right; e.g. (2,5), (1,9), (2,1) become
		// (1,9), (2,1), (2,5).
		unsorted.Sort((Vector2 v1, Vector2 v2) =>
		{
			if (v1.x == v2.x && v1.y == v2.y)
				return 0;
			else if (v1.x < v2.x || (v1.x == v2.x && v1.y < v2.y))
				return -1;
			else if (v1.x > v2.x || (v1.x == v2.x && v1.y > v2.y))
				return 1;
			else
				return (v1.x + v1.y).CompareTo(v2.x + v2.y);
		});

		return unsorted.ToArray();
	}

	void CreateDummyLabels()
	{
		List<string> x = new List<string>();
		x.Add(string.Empty);
		if (_xParent.childCount == 0)
			SetupDiagram(x, _xParent);

		x = new List<string>();
		x.Add(string.Empty);
		if (_yParent.childCount == 0)
			SetupDiagram(x, _yParent);
	}

	void DestroyChildren(Transform transformParent)
	{
		// DestroyImmediate lowers childCount at once; a deferred Destroy would keep old labels
		// counted when step sizes are computed right after.
		for (int i = transformParent.childCount - 1; i >= 0; i--)
		{
			DestroyImmediate(transformParent.GetChild(i).gameObject);
		}
	}

	public void ClearMarks()
	{
		for (int i = _markList.Count - 1; i >= 0; i--)
		{
			Destroy(_markList[i].gameObject);
		}
		// The objects go at the end of the frame, but the list is emptied now so no later step
		// touches them.
		_markList.Clear();
	}
}
