/*
 * Draws a play-history chart from the song plays held by GuitarDiaryManager and keeps it current
 * through that manager's change event. ReloadGraph chooses between the chart and a localized hint,
 * depending on login state and whether there is any data. InitializeDiagram sets the axis labels
 * for the chosen time scale. DrawGraph then groups plays by day, week or month into marks, each
 * placed by its average grade and coloured by grade and play count. Clicking a mark fills the
 * details pane with the period's title, its average score and its most-played songs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ProgressTab : MonoBehaviour
{	
	/// <summary>
	/// Looked up in Start, so it stays null until Start has run.
	/// </summary>
	private DiagramInstantiator _diagram;

	/// <summary>
	/// Selects the chart range: 0 is the last 7 days, 1 the last 6 weeks and 2 the last 6 months.
	/// </summary>
	private int _timeScale;
	private int _diagramMode;
	private UserManager _userManager;

	private List<ISongPlay> _songPlayData;
	private List<string> _lastHorizontalLabels;

	/// <summary>
	/// Mark objects created by the last DrawGraph; ClearGraph destroys them before new ones are
	/// made.
	/// </summary>
	private List<GameObject> _graphList;

	public Color m_lineColor;	

	public DetailsPane m_detailsPane;

	[Header("Hintbox")]
	public GameObject m_songPlayHintBox;
	public Text m_songPlayHintText;

	public Button m_buttonToDisable;

	public string m_notLoggedInInfo = "Please log in to save and view your song play history!";
	public string m_noPlaysInfo = "Play some songs to get helpful data in here!";

	[Header("Labels")]
	public List<Color> m_grades;
	/// <summary>
	/// Indexed by calendar month minus one, so all twelve months are needed.
	/// </summary>
	public List<string> m_months;
	public List<GameObject> m_labelPrefabs;
	/// <summary>
	/// Nine sprites as three rows of three: the grade index times three, plus a play-count bucket
	/// of 0 to 2.
	/// </summary>
	public List<Sprite> m_dataPointSprites;

	private void Start()
	{
		_diagram = transform.GetComponentInChildren<DiagramInstantiator>();
		_timeScale = 0;
		_diagramMode = 0;

		// LoadSongData replaces the cached list and redraws whenever the manager reports new
		// plays.
		GuitarDiaryManager.Instance().onSongPlaysChanged += LoadSongData;
		_songPlayData = GuitarDiaryManager.Instance().GetSongPlays();
		ReloadGraph();
	}

	private void ReloadGraph()
	{
		// Defaults to the hint state; only the branch with data and a logged-in user switches the
		// button and chart back on.
		m_buttonToDisable.gameObject.SetActive(false);
		m_songPlayHintBox.SetActive(true);

		if (_songPlayData != null && _songPlayData.Count > 0 && UserManager.IsLoggedIn)
		{
			m_buttonToDisable.gameObject.SetActive(true);
			m_songPlayHintBox.SetActive(false);

			InitializeDiagram();
			DrawGraph();
		}
		else if (!UserManager.IsLoggedIn)
		{
			ClearGraph();

			_diagram.GraphEnabled = false;
			_diagram.DrawGraph();

			// The term key joins the scene name to the field name, and a found translation
			// overwrites the serialized default text.
			TermData data = LocalizationManager.GetTermData($"{SceneManager.GetActiveScene().name}/m_notLoggedInInfo");
			if (data != null)
			{
				m_notLoggedInInfo = data.GetTranslation(LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage));
			}

			m_songPlayHintText.text = m_notLoggedInInfo;
		}
		else if (UserManager.IsLoggedIn)
		{
			if (_songPlayData == null || _songPlayData.Count == 0)
			{
				ClearGraph();
				_diagram.GraphEnabled = false;
				_diagram.DrawGraph();

				TermData data = LocalizationManager.GetTermData($"{SceneManager.GetActiveScene().name}/m_noPlaysInfo");
				if (data != null)
				{
					m_noPlaysInfo = data.GetTranslation(LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage));
				}
				m_songPlayHintText.text = m_noPlaysInfo;
			}
		}
	}

	void OnEnable() {
		// Unity calls OnEnable before Start, so on the first enable _diagram is still null and
		// Start does the first load.
		if (_diagram != null) {
			ReloadGraph();
		}
	}
	private void LoadSongData(List<ISongPlay> songPlays)
	{
		_songPlayData = songPlays;
		ReloadGraph();
	}

	public int GetTimeScale()
	{
		return _timeScale;
	}

	public void SetTimescale(int timeScale)
	{
		// Redraws only on a real change; setting the same scale again does nothing.
		if (timeScale != _timeScale)
		{
			_timeScale = timeScale;
			ReloadGraph();
		}
	}

	public void SetDiagramMode(int mode)
	{
		_diagramMode = mode;
	}

	private void InitializeDiagram()
	{
		if (_timeScale == 0)
		{
			List<string> last7days = new List<string>();
			for (int i = 6; i >= 0; i--)
			{
				// Oldest day first, e.g. "MON", and today is the last label.
				last7days.Add(DateTime.Today.AddDays(-i).DayOfWeek.ToString().Substring(0,3).ToUpper());
			}

			_diagram.SetLabels(last7days);
			_lastHorizontalLabels = last7days;
		}
		else if (_timeScale == 1)
		{
			List<string> last6Weeks = new List<string>();

			for (int i = 5; i >= 0; i--)
			{
				// Steps back in whole weeks from today, so the labels run oldest first, e.g. "WK
				// 12".
				int week = GetIso8601WeekOfYear(DateTime.Today.AddDays(-i*7));
				last6Weeks.Add("WK " + week);
			}

			_diagram.SetLabels(last6Weeks);
			_lastHorizontalLabels = last6Weeks;
		}
		else if (_timeScale == 2)
		{
			List<string> lastMonths = new List<string>();

			for (int i = 5; i >= 0; i--)
			{
				int month = DateTime.Today.AddMonths(-i).Month;
				lastMonths.Add( m_months[month-1] );
			}

			_diagram.SetLabels(lastMonths);
			_lastHorizontalLabels = lastMonths;
		}

		for (int i = 0; i < m_labelPrefabs.Count; i++)
		{
			// Tints every Image under each grade label with the grade colour of the same index.
			Image[] images = m_labelPrefabs[i].GetComponentsInChildren<Image>();
			for (int j = 0; j < images.Length; j++)
			{
				images[j].color = m_grades[i];
			}
		}

		// The tinted grade prefabs go to the diagram as a second label set, after the time labels.
		_diagram.SetLabels(m_labelPrefabs, false);
	}

	private void ClearGraph()
	{
		if (_graphList != null)
		{
			for (int i = 0; i < _graphList.Count; i++)
			{
				Destroy(_graphList[i]);
			}

			_diagram.ClearMarks();
			_graphList.Clear();
		}
	}

	private void DrawGraph()
	{
		_diagram.GraphEnabled = true;
		_diagram.GraphColor = m_lineColor;
		_diagram.MarkPositioningStyle = PositioningStyle.relative;

		ClearGraph();
		// A fresh list is created after ClearGraph, so _graphList only ever holds this draw's
		// marks.
		_graphList = new List<GameObject>();

		List<Vector3> pointLocations = new List<Vector3>();

		List<ISongPlay> songPlays = _songPlayData;

		List<ISongPlay> relatedPlays = new List<ISongPlay>();

		List<int> sizes = new List<int>();

		if (songPlays != null && songPlays.Count > 0)
		{
			// Sorting by calendar date lets one forward pass gather each period's plays into a run
			// of neighbours.
			songPlays.Sort(
				delegate(ISongPlay x, ISongPlay y)
				{
					DateTime xDate = TimeUtils.UnixTimeStampToDateTime(x.GetTimestamp()).Date;
					DateTime yDate = TimeUtils.UnixTimeStampToDateTime(y.GetTimestamp()).Date;

					return DateTime.Compare(xDate, yDate);
				}
			);

			// Plays earlier than this bound get a negative difference and are skipped, e.g. on the
			// 7-day scale anything before today minus 6 days.
			DateTime currentDate = GetLowerDateRange();
			DateTime playDate = DateTime.Today;

			for (int i = 0; i < songPlays.Count; i++)
			{
				ISongPlay play = songPlays[i];

				playDate = TimeUtils.UnixTimeStampToDateTime( play.GetTimestamp() ).Date;
				int dateDifference = -1;
				if (_timeScale == 0)
				{
					dateDifference = playDate.CompareTo(currentDate);
				}
				else if (_timeScale == 1)
				{
					// Weeks compare by ISO week number (by week-starting Monday across years) and
					// months by year and then month, so plays in the same period as currentDate
					// give zero and join the current bucket.
					if (playDate.Year != currentDate.Year) {
						dateDifference = playDate.AddDays(-(((int)playDate.DayOfWeek + 6) % 7)).CompareTo( currentDate.AddDays(-(((int)currentDate.DayOfWeek + 6) % 7)) );
					}
					else {
						dateDifference = GetIso8601WeekOfYear(playDate).CompareTo( GetIso8601WeekOfYear(currentDate) );
					}
					
				}
				else if (_timeScale == 2)
				{
					if (playDate.Year != currentDate.Year) {
						dateDifference = playDate.Year.CompareTo(currentDate.Year);						
					}
					else {
						dateDifference = playDate.Month.CompareTo(currentDate.Month);
					}
					
				}

				if (dateDifference < 0)
				{
					continue;
				}

				if (dateDifference == 0)
				{
					relatedPlays.Add(play);
				}
				else if (dateDifference > 0)
				{
					// A later period closes the current bucket. Its mark is built from the
					// gathered plays, and the new play then starts the next bucket.
					GameObject newMarkObject = GameObject.Instantiate(_diagram.m_markPrefab);
					newMarkObject.transform.SetParent(_diagram.transform, false);
					newMarkObject.transform.localScale = Vector3.one;
					if (relatedPlays.Count > 0)
					{
						float averageScore = GetAverage(relatedPlays);
						newMarkObject.GetComponent<Image>().sprite = GetSprite( relatedPlays.Count, averageScore );
						SetButtonData(newMarkObject, relatedPlays, currentDate);
						float recalculatedAverage = RecalculatePositionByLabels(averageScore);
						Vector3 position = PositionForSongplays(relatedPlays, currentDate, recalculatedAverage);

						_graphList.Add(newMarkObject);
						pointLocations.Add(position);
						sizes.Add(relatedPlays.Count);
					}
					else
					{
						// On the first play inside the range the bucket is still empty, so the
						// object made just above is thrown away.
						Destroy(newMarkObject);
					}
					

					relatedPlays = new List<ISongPlay>();
					relatedPlays.Add(play);
					currentDate = playDate;
				}
			}

			// The last bucket has no later play to close it, so it is turned into a mark here.
			if(relatedPlays.Count > 0)
			{
				GameObject newMarkObject = GameObject.Instantiate(_diagram.m_markPrefab);
				newMarkObject.transform.SetParent(_diagram.transform, false);
				newMarkObject.transform.localScale = Vector3.one;
				float averageScore = GetAverage(relatedPlays);
				newMarkObject.GetComponent<Image>().sprite = GetSprite( relatedPlays.Count, averageScore );
				SetButtonData(newMarkObject, relatedPlays, playDate);

				float recalculatedAverage = RecalculatePositionByLabels(averageScore);
				Vector3 position = PositionForSongplays(relatedPlays, playDate, recalculatedAverage);

				_graphList.Add(newMarkObject);
				pointLocations.Add(position);
				sizes.Add(relatedPlays.Count);
			}

			
		}

		for (int i = 0; i < _graphList.Count; i++)
		{
			// Every mark shows its play count as text; the three lists were filled in step, so one
			// index matches across them.
			_diagram.CreateMark(_graphList[i], pointLocations[i], Color.white, sizes[i].ToString());
		}
		
		_diagram.DrawGraph();
	}

	/// <summary>
	/// Wires a mark's click to the ElementMover on this object and to filling the details pane. The
	/// closure holds the bucket's list and date.
	/// </summary>
	private void SetButtonData(GameObject button, List<ISongPlay> plays, DateTime date)
	{
		ElementMover mover = GetComponent<ElementMover>();

		Button buttonComponent = button.GetComponent<Button>();
		buttonComponent.onClick.AddListener(mover.Move);
		buttonComponent.onClick.AddListener( delegate { 
			m_detailsPane.SetTitle(GetHorizontalLabelForItem(date));
			m_detailsPane.SetScore(GetScoreAverage(plays));
			m_detailsPane.SetColor(m_grades[GetScoreIndex(GetAverage(plays))]);

			string mostPlayedTranslation = "Most Played";
			TermData data = LocalizationManager.GetTermData("Most Played");
			if (data != null) {
				mostPlayedTranslation = data.GetTranslation(LocalizationManager.Sources[0].GetLanguageIndex(LocalizationManager.CurrentLanguage));
			};
			
			m_detailsPane.SetDescription($"<b>{mostPlayedTranslation}:</b>\n{GetTopSongs(plays, 5)}");
		});
	}

	private string GetTopSongs(List<ISongPlay> plays, int amount)
	{
		string returnString = string.Empty;

		// Sorts the caller's list in place by song name; the list is the one captured by the
		// mark's click handler.
		plays.Sort(
			delegate(ISongPlay x, ISongPlay y)
			{
				return x.GetSongName().CompareTo(y.GetSongName());
			}
		);

		List<KeyValuePair<ISongPlay,int>> topPlays = new List<KeyValuePair<ISongPlay, int>>();

		Dictionary<string, KeyValuePair<ISongPlay,int>> playsBySong = new Dictionary<string, KeyValuePair<ISongPlay, int>>();

		for (int i = 0; i < plays.Count; i++)
		{
			string songId = plays[i].GetSongId();
			// Counts plays per song id and keeps the last play seen for the name and artist shown.
			if (playsBySong.ContainsKey(songId))
			{
				playsBySong[songId] = new KeyValuePair<ISongPlay, int>(plays[i], playsBySong[songId].Value + 1);
			}
			else
			{
				playsBySong[songId] = new KeyValuePair<ISongPlay, int>(plays[i], 1);
			}
		}

		if (playsBySong.Count > 0)
		{
			foreach (var songId in playsBySong.Keys)
			{
				bool inserted = false;

				if (topPlays.Count == 0)
				{
					topPlays.Add(playsBySong[songId]);
					continue;
				}

				for (int i = 0; i < topPlays.Count; i++)
				{
					// Insertion sort by count, highest first; a song tied with an earlier one is
					// placed after it.
					if (playsBySong[songId].Value > topPlays[i].Value)
					{
						topPlays.Insert(i, playsBySong[songId]);
						inserted = true;
						break;
					}
				}

				if (!inserted)
				{
					topPlays.Add(playsBySong[songId]);
				}
			}

			// Takes at most amount entries, e.g. 5 when there are 8 songs or all 3 when there are
			// 3.
			for (int i = topPlays.Count >= amount ? amount : topPlays.Count, j = 0; j < i; j++)
			{
				string name = topPlays[j].Key.GetSongName();
				string artist = topPlays[j].Key.GetArtist();

				// Names longer than 19 characters and artists longer than 18 are cut and given
				// "...".
				if (name.Length > 19)
				{
					name = name.Substring(0, 19) + "...";
				}

				if (artist.Length > 18)
				{
					artist = artist.Substring(0, 18) + "...";
				}

				// Each entry is a number and a grey artist line, then the song name; only the last
				// entry has no trailing newline.
				returnString += $"{(j+1)}. <color=#ccc>{artist}</color>\n{name}{(j == i-1 ? string.Empty : "\n")}";
			}
		}

		return returnString;
	}

	private string GetScoreAverage(List<ISongPlay> songPlays)
	{
		// Maps the 0–1 grade average onto a 1–3 scale, e.g. 0.5 gives "2.0".
		return Mathf.Lerp(1, 3, GetAverage(songPlays)).ToString("0.0");
	}

	private float GetAverage(List<ISongPlay> songPlays)
	{
		float scoreSum = 0;

		for (int i = 0; i < songPlays.Count; i++)
		{
			// Each play counts 0 at a score up to 0.5, 0.5 up to 0.9 and 1 above that. For
			// example, scores 0.4, 0.8 and 0.95 sum to 1.5, which averages to 0.5.
			scoreSum += songPlays[i].GetRScore() <= 0.5f ? 0 : songPlays[i].GetRScore() <= 0.9f ? 0.5f : 1;
		}

		return scoreSum / songPlays.Count;
	}


	private string GetHorizontalLabelForItem(DateTime date)
	{
		int itemIndex = 0;

		if (_timeScale == 0)
		{
			// Gives the full day name, "Week " with the ISO number, or the full month name in the
			// current culture.
			return date.DayOfWeek.ToString();
		}
		else if (_timeScale == 1)
		{
			return "Week " + GetIso8601WeekOfYear(date);
		}
		else if (_timeScale == 2)
		{
			return date.ToString("MMMM");
		}

		if (_lastHorizontalLabels.Count > 0 && itemIndex < _lastHorizontalLabels.Count)
		{
			return _lastHorizontalLabels[_lastHorizontalLabels.Count - 1 - itemIndex];
		}
		else
		{
			return string.Empty;
		}
	}

	private Vector3 PositionForSongplays( List<ISongPlay> relatedPlays, DateTime date, float averageScore )
	{
		Vector3 position = Vector3.zero;

		if (_timeScale == 0)
		{
			// The x value is the centre of the column counted from the left, e.g. today is (6 −
			// 0)/7 + 1/14 ≈ 0.93. The z value carries the mark size.
			int daysAgo = (int)(DateTime.Today.Subtract(date).TotalDays);

			position = new Vector3((6f - daysAgo) / 7f + (1f / 7f / 2f),
			averageScore,
			GetSize(relatedPlays.Count));
		}
		else if (_timeScale == 1)
		{
			// Moves both dates back to their week's Monday, then counts whole weeks between them.
			int weeksAgo = (int)(DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7)).Subtract(date.AddDays(-(((int)date.DayOfWeek + 6) % 7))).TotalDays) / 7;
			position = new Vector3((5f - weeksAgo) / 6f + (1f / 6f / 2f),
			averageScore,
			GetSize(relatedPlays.Count));
		}
		else if (_timeScale == 2)
		{
			// Counts calendar months across years, e.g. November last year seen from March is 12 +
			// 3 − 11 = 4, giving x = 1/6 + 1/12 = 0.25.
			int monthsAgo = ((DateTime.Today.Year - date.Year) * 12) + DateTime.Today.Month - date.Month;
			position = new Vector3((5f - monthsAgo) / 6f + (1f / 6f / 2f),
			averageScore,
			GetSize(relatedPlays.Count));
		}

		return position;
	}

	private float RecalculatePositionByLabels(float average)
	{
		int amount = m_labelPrefabs.Count;
		
		float toReturn = average;
		if (amount > 0)
		{
			// Places a 0, 0.5 or 1 average at the centre of a label band; with three labels these
			// become 1/6, 1/2 and 5/6.
			toReturn = (toReturn * 2.0f) * (1f / amount) + ((1f / amount) * 0.5f);
		}

		return toReturn;
	}

	public static int GetIso8601WeekOfYear(DateTime time)
    {
        // Moving Monday to Wednesday forward three days lands them on the same week's Thursday to
        // Saturday, so the FirstFourDayWeek rule numbers them as ISO 8601 does at year ends.
        DayOfWeek day = System.Globalization.CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
        if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
        {
            time = time.AddDays(3);
        }

        return System.Globalization.CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, System.Globalization.CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
    }

	private float GetSize(int noPlays)
	{
		return 80;
	}

	private int GetScoreIndex(float scoreAverage)
	{
		// An average of 0.9 or more gives 0, 0.5 up to 0.9 gives 1, and below 0.5 gives 2.
		return scoreAverage < 0.5f ? 2 : scoreAverage < 0.9f ? 1 : 0;
	}

	private Sprite GetSprite(int noPlays, float scoreAverage)
	{
		int scoreSpritesIndex = GetScoreIndex(scoreAverage);
		scoreSpritesIndex *= 3;

		int playSpritesIndex = 0;

		switch (_timeScale)
		{
			case 0:
			{
				// Play-count thresholds grow with the period length. For example, 5 plays in a day
				// are bucket 1, and with grade index 1 that picks sprite 3 + 1 = 4.
				playSpritesIndex = noPlays <= 3 ? 0 : noPlays <= 6 ? 1 : 2;
				break;
			}
			case 1:
			{
				playSpritesIndex = noPlays <= 6 ? 0 : noPlays <= 14 ? 1 : 2;
				break;
			}
			case 2:
			{
				playSpritesIndex = noPlays <= 14 ? 0 : noPlays <= 28 ? 1 : 2;
				break;	
			}
		}

		return m_dataPointSprites[scoreSpritesIndex + playSpritesIndex];
	}

	private DateTime GetLowerDateRange()
	{
		if (_timeScale == 0)
		{
			return DateTime.Today.AddDays(-6);
		}
		else if (_timeScale == 1)
		{
			return DateTime.Today.AddDays(-5*7);
		}
		else if (_timeScale == 2)
		{
			return DateTime.Today.AddMonths(-5);
		}
		else
		{
			return DateTime.Today.AddDays(-1*7);
		}
	}
}
