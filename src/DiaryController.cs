/*
 * Drives the diagram for testing: at start it sets index positioning aligned to labels with a
 * random line colour, adds seven random marks, then sets weekday labels on x and a random number
 * of copies of one sprite on y. An IMGUI panel lets the y row count be typed and reloads random
 * marks in the chosen positioning style.
 */
using UnityEngine;
using System.Collections.Generic;

public class DiaryController : MonoBehaviour
{
	public DiagramInstantiator m_diagramInstantiator;
	public Sprite m_labelSprite;
	public int m_numberToSpawn = 15;

	List<string> _stringList;
	List<Sprite> _spriteList;
	int _currentRows;
	string CurrentText = string.Empty;

	void Start()
	{
		m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.index;
		m_diagramInstantiator.AlignToLabels = true;

		m_diagramInstantiator.GraphEnabled = true;
		m_diagramInstantiator.GraphColor = Random.ColorHSV();

		_spriteList = new List<Sprite>();

		for (int i = 0; i < Random.Range(3, 7); i++)
		{
			_spriteList.Add(m_labelSprite);
			_currentRows = i;
		}

		_stringList = new List<string> { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };

		for (int i = 0; i < 7; i++)
		{
			// Indices run from 1 to the label count, so with AlignToLabels each mark lands in a
			// cell centre; marks made before labels exist sit on blank placeholder axes until
			// SetLabels below moves them.
			m_diagramInstantiator.CreateMark(
				new Vector3(Random.Range(0, _stringList.Count) + 1, Random.Range(0, _spriteList.Count) + 1, Random.Range(20f, 100f)),
				Random.ColorHSV());
		}

		m_diagramInstantiator.SetLabels(_stringList, true);
		m_diagramInstantiator.SetLabels(_spriteList, false);
	}

	void CreateRelativeMarks(int amount)
	{
		m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.relative;
		for (int i = 0; i < amount; i++)
		{
			// Fractions from 0 to 1 span the whole rect.
			m_diagramInstantiator.CreateMark(new Vector3(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(20f, 100f)), Random.ColorHSV());
		}
	}

	void CreateIndexedMarks(int amount)
	{
		m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.index;
		for (int i = 0; i < amount; i++)
		{
			Debug.Log(_stringList.Count);
			Debug.Log(_spriteList.Count);

			Debug.Log(m_diagramInstantiator.name);
			
			m_diagramInstantiator.CreateMark(
				new Vector3(Random.Range(0, _stringList.Count) + 1, Random.Range(0, _spriteList.Count) + 1, Random.Range(20f, 100f)),
				Random.ColorHSV());
		}
	}

	void CreateAbsoluteMarks(int amount, float xMax, float yMax)
	{
		m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.absolute;
		for (int i = 0; i < amount; i++)
		{
			// These values are used unchanged as local positions.
			m_diagramInstantiator.CreateMark(new Vector3(Random.Range(0, xMax), Random.Range(0, yMax), Random.Range(20f, 100f)), Random.ColorHSV());
		}
	}

	void Reload()
	{
		// Each Create method sets the style again, which clears marks once more before new ones
		// are made; DrawGraph then fits the line to them.
		m_diagramInstantiator.ClearMarks();

		if (m_diagramInstantiator.MarkPositioningStyle == PositioningStyle.index)
		{
			CreateIndexedMarks(m_numberToSpawn);
		}
		if (m_diagramInstantiator.MarkPositioningStyle == PositioningStyle.relative)
		{
			CreateRelativeMarks(m_numberToSpawn);
		}
		if (m_diagramInstantiator.MarkPositioningStyle == PositioningStyle.absolute)
		{
			CreateAbsoluteMarks(m_numberToSpawn, 800, 600);
		}

        m_diagramInstantiator.GraphColor = Random.ColorHSV();
		m_diagramInstantiator.DrawGraph();
	}

	void OnGUI()
	{
		// OnGUI runs for every GUI event, so while the field holds a number the y labels are
		// rebuilt and all marks repositioned on each event.
		CurrentText = GUILayout.TextField(CurrentText);

		// Text that fails to parse is wiped, and parsed text is rewritten in canonical form, e.g.
		// "007" becomes "7"; zero leaves the y axis empty.
		if (int.TryParse(CurrentText, out _currentRows))
		{
			CurrentText = _currentRows.ToString();

			_spriteList.Clear();
			for (int i = 0; i < _currentRows; i++)
			{
				_spriteList.Add(m_labelSprite);
			}
			m_diagramInstantiator.SetLabels(_spriteList, false);
		}
		else
		{
			CurrentText = string.Empty;
		}

		if (GUILayout.Button("Reload"))
		{
			Reload();
		}

		if (GUILayout.Button("Relative"))
		{
			// Setting the style clears the marks before Reload refills them.
			m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.relative;
			Reload();
		}

		if (GUILayout.Button("Indexed"))
		{
			m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.index;
			Reload();
		}

		if (GUILayout.Button("Absolute"))
		{
			m_diagramInstantiator.MarkPositioningStyle = PositioningStyle.absolute;
			Reload();
		}
	}
}
