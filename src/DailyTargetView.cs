/*
 * Draws a grid of target fields, one column per shown day and one field per possible target, and
 * skins each field by comparing that day's song plays with the selected daily goal. Awake reads
 * the goal from the diary manager and sizes the grid and slider, Start builds the columns once,
 * and later OnEnable calls and slider moves only re-skin the existing fields. Dragging the slider
 * changes only the local goal; Update hands it to the manager when the touch or mouse is released.
 * m_init stays true from Awake until Start finishes, which blocks the slider callback and the
 * OnEnable refresh while the grid does not exist yet.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Class that displays daily target slider and the stars.
/// </summary>
public class DailyTargetView : MonoBehaviour {

	#region Editor

	/// <summary>
	/// Fields per day column; it also becomes the slider's maximum and the second size of
	/// m_dailyTargetFields.
	/// </summary>
	[SerializeField]
	int m_maxDailyTargets;

	/// <summary>
	/// how many days user can see back
	/// </summary>
	[SerializeField]
	int m_numberOfDaysShown;

	/// <summary>
	/// Goal shown in the grid; it follows the slider at once but reaches the manager only when
	/// Update sees the release.
	/// </summary>
	[SerializeField]
	int m_selectedDailyGoal;

	/// <summary>
	/// Alpha given to fields at or above the goal that have not been played yet.
	/// </summary>
	[Range(0, 1)]
	[SerializeField]
	float m_inactiveFieldAlpha;
	#endregion


	#region Hidden Variables

	GameObject m_targetView;

	[SerializeField]
	GameObject m_textPrefab;
	[SerializeField]
	GameObject m_picturePrefab;

	[SerializeField]
	GameObject m_dayColumnPrefab;

	/// <summary>
	/// Badge placed at the top of a day column when plays exceed m_maxDailyTargets; its name is
	/// also used to find a badge that is already there.
	/// </summary>
	[SerializeField]
	GameObject m_overDrivePrefab;
	[SerializeField]
	float m_overDriveOffsetFromTop;

	Slider m_targetSlider;

	/// <summary>
	/// Info about targets that are set.
	/// </summary>
	GameObject[,] m_dailyTargetFields;

	/// <summary>
	/// True from Awake until the end of Start, so setting slider.value in Awake does not make
	/// SliderValueChanged re-skin fields that are not built yet.
	/// </summary>
	bool m_init = false;

	/// <summary>
	/// Set by a slider drag and cleared once Update has stored the goal.
	/// </summary>
	bool m_sliderValueChanged = false;

	GuitarDiaryManager m_gManager;
	#endregion


	#region Methods

	void Awake() {
		m_gManager = GuitarDiaryManager.Instance();
		m_targetSlider = gameObject.GetComponentInChildren<Slider>();
		// A stored goal outside the slider's range is replaced by the slider's current rounded
		// value. This check runs before maxValue is changed below.
		if (m_gManager.GetDailyGoal() < m_targetSlider.minValue || m_gManager.GetDailyGoal() > m_targetSlider.maxValue) {
			m_gManager.SetDailyGoal(Mathf.RoundToInt(m_targetSlider.value));
		}
		m_selectedDailyGoal = m_gManager.GetDailyGoal();
		m_init = true;
		m_sliderValueChanged = false;
		// Indexed as [days back, level], where days back 0 is today.
		m_dailyTargetFields = new GameObject[m_numberOfDaysShown, m_maxDailyTargets];
		m_targetSlider.maxValue = m_maxDailyTargets;
		m_targetSlider.value = m_selectedDailyGoal;
		m_targetView = transform.Find("TargetView").gameObject;
	}

	public void Start() {

		GenerateWeekView();
		UpdateStreaks();
		m_init = false;
	}

	void GenerateWeekView() {

		for (int day = 0; day < m_numberOfDaysShown; day++) {
			// Columns are created oldest first, so days counts down to 0 while day counts up; with
			// 7 days shown, the first column is 6 days back.
			int days = m_numberOfDaysShown - 1 - day;

			var dayColumn = Instantiate<GameObject>(m_dayColumnPrefab);
			dayColumn.transform.SetParent(m_targetView.transform, false);

			// Generate the columnview
			for (int level = m_maxDailyTargets - 1; level >= 0; level--) {

				// Make the empty target field
				GameObject obj = Instantiate<GameObject>(m_picturePrefab);
				obj.transform.SetParent(dayColumn.transform, false);
				obj.name = "Day_" + days + "_Level_" + level;

				//Checker mark for completed targets
				ImageSwitcher swticher = obj.GetComponent<ImageSwitcher>();
				HandleImageSwap(days, level, swticher);
				// Stored by days back, which lets UpdateWeekView and CheckForOverDrives use the
				// day index directly.
				m_dailyTargetFields[days, level] = obj;
			}

			// create weekday texts
			var weekdayTextObject = CreateWeekdayObjects(days);
			weekdayTextObject.transform.SetParent(dayColumn.transform, false);
			// Only today's weekday text gets the "Today" tag.
			if (days == 0) {
				weekdayTextObject.AddComponent<DynamicTag>().SetDynamicTag("Today");
			}

			// add overdrive boost if enough songs have been played that day
			CheckForOverDrives(days);
		}
	}

	void UpdateWeekView() {

		for (int day = 0; day < m_numberOfDaysShown; day++) {
			for (int level = 0; level < m_maxDailyTargets; level++) {

				// Reuses the fields built by GenerateWeekView; nothing is instantiated here except
				// a possible overdrive badge.
				GameObject obj = m_dailyTargetFields[day, level];

				//Checker mark for completed targets
				ImageSwitcher swticher = obj.GetComponent<ImageSwitcher>();
				HandleImageSwap(day, level, swticher);
			}

			// add overdrive boost if enough songs have been played that day
			CheckForOverDrives(day);
		}
	}


	void HandleImageSwap(int days, int currentField, ImageSwitcher switcherObj) {

		// Goes back the given number of days from the current moment; GetPlaysForDate matches only
		// the date part.
		DateTime currentDay = DateTime.Now.Subtract(TimeSpan.FromDays(days));
		int songsPlayed = GetSongsPlayed(currentDay);

		switcherObj.SetAlpha(1);

		// Mark the day columns for the current day
		if (days == 0) {
			switcherObj.SetAspectEnforcement(false);
			var layoutEle = switcherObj.gameObject.AddComponent<LayoutElement>();
			layoutEle.minWidth = 40;
		}

		// With goal 3 and 4 plays, fields 0 and 1 show doneTarget, fields 2 and 3 show
		// overLimitTarget because they are at or above goal minus one, and field 4 shows
		// emptyTarget at the faded alpha.
		if (currentField < songsPlayed) {

			// when too many songs have been played. 
			if (currentField >= m_selectedDailyGoal - 1) {
				switcherObj.ChangeTargetToSprite("overLimitTarget");
			} else {
				// Normal: Make sure which ones are marked as done
				switcherObj.ChangeTargetToSprite("doneTarget");
			}

		} else {
			// Unplayed fields below goal minus one keep full alpha, so only the part still missing
			// toward the goal and beyond it is faded.
			if (currentField >= m_selectedDailyGoal - 1) {
				// Field belongs to a target that is not yet reached. 
				switcherObj.SetAlpha(m_inactiveFieldAlpha);
			}
			// Empty State
			switcherObj.ChangeTargetToSprite("emptyTarget");
		}
	}

	private void CheckForOverDrives(int day) {

		var currentDay = DateTime.Now.Subtract(TimeSpan.FromDays(day));
		int songsPlayed = GetSongsPlayed(currentDay);
		// The badge shows only the excess; e.g. 7 plays with 5 fields shows 2.
		if (songsPlayed > m_maxDailyTargets) {
			// There's Buffs
			var lastTarget = m_dailyTargetFields[day, 0].transform.parent.GetChild(0);
			if (lastTarget.name.Contains(m_overDrivePrefab.name)) {
				lastTarget.GetComponentInChildren<StringReplacer>().ReplaceWithNumber(songsPlayed - m_maxDailyTargets);
			} else {
				// Add BonusImage
				var overDrive = Instantiate<GameObject>(m_overDrivePrefab);
				overDrive.GetComponentInChildren<StringReplacer>().ReplaceWithNumber(songsPlayed - m_maxDailyTargets);
				var rect = overDrive.GetComponent<RectTransform>();
				rect.SetParent(lastTarget.parent, false);
				rect.SetAsFirstSibling();
				rect.anchoredPosition = Vector2.zero;
				rect.anchoredPosition += Vector2.up * m_overDriveOffsetFromTop;
			}
		}
	}

	/// <summary>
	/// Refreshes UI.
	/// </summary>
	public void OnEnable() {

		// Skipped on the enable that comes between Awake and Start, because the grid is only built
		// in Start.
		if (m_init == false) {
			UpdateWeekView();
			UpdateStreaks();
			m_selectedDailyGoal = m_gManager.GetDailyGoal();
			m_targetSlider.value = m_selectedDailyGoal;
		}
	}

	void UpdateStreaks() {
		// Searches the whole subtree of the parent, so tagged texts outside this view are updated
		// too.
		var streaks = transform.parent.GetComponentsInChildren<DynamicTag>();
		for (var i = 0; i < streaks.Length; i++) {
			switch (streaks[i].Tag()) {
				case "CurrentStreak":
					streaks[i].GetComponent<StringReplacer>().ReplaceWithNumber(m_gManager.GetCurrentStreak());
					break;
				case "BestStreak":
					streaks[i].GetComponent<StringReplacer>().ReplaceWithNumber(m_gManager.GetBestStreak());
					break;
				case "GoalString":
					streaks[i].GetComponent<StringReplacer>().ReplaceWithNumber(m_gManager.GetDailyGoal());
					break;
				default:
					break;
			}
		}

	}

	int GetSongsPlayed(DateTime day) {
		return m_gManager.GetPlaysForDate(day);
	}

	/// <summary>
	/// Called from the Slider playing with the moused/finger
	/// </summary>
	/// <param name="newValue"></param>
	public void SliderValueChanged(float newValue) {
		// Re-skins at once from the rounded slider value, but leaves saving the goal to Update.
		if (m_init == false) {
			m_selectedDailyGoal = Mathf.RoundToInt(newValue);
			m_sliderValueChanged = true;

			UpdateWeekView();
		}
	}

	GameObject CreateTextObjectWithName(string name) {

		GameObject obj = Instantiate<GameObject>(m_textPrefab);
		Text text = obj.GetComponent<Text>();
		text.text = name;
		text.name = "text_" + name;
		return text.gameObject;
	}

	GameObject CreateWeekdayObjects(int daysBack) {
		GameObject obj = Instantiate<GameObject>(m_textPrefab);
		Text text = obj.GetComponent<Text>();
		if (daysBack != 0) {
			// Shows the first three letters of the weekday in upper case, e.g. "MON".
			text.text = DateTime.Now.Subtract(TimeSpan.FromDays(daysBack)).DayOfWeek.ToString().Substring(0, 3).ToUpper();
		} else {
			text.text = "TODAY";
		}
		text.name = "text_" + transform.name;

		return text.gameObject;
	}

	#region Update

	// Update is called once per frame
	void Update() {
		// On a handheld device, a drag counts as finished once no touches remain; a left mouse
		// release stores the goal on any device, even if the slider did not move.
		if ((m_sliderValueChanged == true && SystemInfo.deviceType == DeviceType.Handheld && Input.touches.Length == 0) || Input.GetMouseButtonUp(0)) {
			m_gManager.SetDailyGoal(m_selectedDailyGoal);
			m_sliderValueChanged = false;
		}

	}
	#endregion
	#endregion
}
