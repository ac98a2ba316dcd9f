/*
 * Keeps each song's self-assessment score, stored in PlayerPrefs as one comma-separated string and
 * copied to a PersistentString backup when the app goes to the background. Start restores that
 * backup into PlayerPrefs if the PlayerPrefs value is missing or empty, then loads the string into
 * a dictionary keyed by song id. Assessing a song updates the dictionary, rewrites the whole
 * string and raises onAssessmentsChanged. Score colors follow the current skin.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

public class SelfAssessmentManager : Peldevio.BasicBehaviour
{
	public const int Unassessed = -1;
	public const string SELF_ASSESSMENT_KEY = "self_assessed_songs";
	public const string AssessmentPersistentStorageKey = "SelfAssessmentManager";

	public Color m_goodColor, m_mediumColor, m_badColor, m_disabledColor;

    public UnityEvent onAssessmentsChanged;

	private int _assessment;
	private Song _lastSong;

	private bool _assessmentsLoaded;
	private Dictionary<string, int> _songAssessments;

	private static SelfAssessmentManager _instance;
	
	public static SelfAssessmentManager Instance
	{
		get
		{
			// Found lazily with a scene search and cached; stays null if no instance exists.
			if (_instance == null)
			{
				_instance = Object.FindObjectOfType<SelfAssessmentManager>();
			}

			return _instance;
		}
	}

	void Start()
	{
		if (PersistentString.HasPermission)
		{
			string self_assessments_bak = PersistentString.Recall(AssessmentPersistentStorageKey);
			// The backup is copied only when PlayerPrefs holds no usable value, and this must
			// happen before RestoreAssessments reads PlayerPrefs below.
			if (!(PlayerPrefs.HasKey(SELF_ASSESSMENT_KEY) && !string.IsNullOrEmpty(PlayerPrefs.GetString(SELF_ASSESSMENT_KEY))))
			{
				if (!string.IsNullOrEmpty(self_assessments_bak))
				{
					Utility.Log.Message("Restore self assessments from persistent backup");
					PlayerPrefs.SetString(SELF_ASSESSMENT_KEY, self_assessments_bak);
				}
			}
		}

		_songAssessments = new Dictionary<string, int>();
		_assessment = Unassessed;

		OnSkinWasChanged();
		SkinManager.Instance.onSkinWasChanged += this.OnSkinWasChanged;
		
		RestoreAssessments();		 
	}

	void OnDestroy()
	{
		SkinManager.Instance.onSkinWasChanged -= this.OnSkinWasChanged;
	}

	protected override void OnEnterBackground()
	{
		base.OnEnterBackground();
		Backup();
	}

	public void Clear()
	{
		PlayerPrefs.DeleteKey(SELF_ASSESSMENT_KEY);
		if (PersistentString.HasPermission)
		{
			PersistentString.Remove(AssessmentPersistentStorageKey);
		}
		// With the key deleted, Reload leaves the dictionary empty.
		Reload();
		onAssessmentsChanged.Invoke();
	}

	public void Reload()
	{
		_songAssessments.Clear();

		// Resetting the flag is needed because RestoreAssessments skips loading once it has
		// succeeded.
		_assessmentsLoaded = false;
		RestoreAssessments();
	}

	public void Backup()
	{
		if (PlayerPrefs.HasKey(SELF_ASSESSMENT_KEY))
		{
			Utility.Log.Message("Backing up self assessments");
			PersistentString.Store(AssessmentPersistentStorageKey, PlayerPrefs.GetString(SELF_ASSESSMENT_KEY));
		}
	}

	//set up all the variables we need for the skin we're using in this app
	public void OnSkinWasChanged()
	{
		m_goodColor = SkinManager.Instance.currentSkin.selfAssGoodColor;
		m_badColor = SkinManager.Instance.currentSkin.selfAssBadColor;
		m_mediumColor = SkinManager.Instance.currentSkin.selfAssMediumColor;
	}

	void SetToColor(List<Image> images, Color toColor)
	{
		for (int i = 0; i < images.Count; i++)
		{
			images[i].color = toColor;
		}
	}

	public int LastAssessment
	{
		get { return _assessment; }
	}

	public Song LastAssessedSong
	{
		get { return _lastSong; }
	}

	public Color GetColorForValue(int value)
	{
		// Scores 1 to 3 map to bad, medium and good; Unassessed and any other value get the
		// disabled color.
		switch (value)
		{
			case 1:
				return m_badColor;
			case 2:
				return m_mediumColor;
			case 3:
				return m_goodColor;
			default:
				return m_disabledColor;
		}
	}

	public int GetAssessmentForSong(string songId)
	{
		int assessment = Unassessed;

		if (_songAssessments != null && _songAssessments.ContainsKey(songId))
		{
			assessment = _songAssessments[songId];
		}

		return assessment;
	}

	public void SetAssessment(int assessment)
	{
		_assessment = assessment;
		_lastSong = CurrentSong.song;
	}

	public void SelfAssessSong (Song song, int assessment)
	{
		_assessment = assessment;
		_lastSong = song;

		// The check admits Unassessed (-1) too, so a song can be stored as explicitly unassessed;
		// songs without a list id are not stored but still raise the event and analytics.
		if (_assessment >= SelfAssessmentManager.Unassessed
		    && _lastSong.songIdInList != null)
		{
			_songAssessments[_lastSong.songIdInList] = assessment;
			SaveAssessments();
		}

		onAssessmentsChanged.Invoke();

		MellevelAnalytics analytics = MellevelAnalytics.Instance();

		// Track event
		string eventName = "Song Play Assessment";
		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties.Add("Type", "Self");
		properties.Add("Source", "Playground");
		properties.Add("Assessment", assessment);
		properties.Add("Artist", song.artist);
		properties.Add("Song", song.title);
		analytics.MixpanelLogEvent(eventName, properties);
		
	}
	
	public void SelfAssess(int assessment)
	{
		SetAssessment(assessment);

		// Unlike SelfAssessSong, this raises no event and logs no analytics.
		if (assessment >= SelfAssessmentManager.Unassessed 
		    && _lastSong.songIdInList != null)
		{
			_songAssessments[_lastSong.songIdInList] = assessment;
			SaveAssessments();
		}
	}

	private void SaveAssessments()
	{
		// Written as id,score pairs, e.g. {a:3, b:1} becomes a,3,b,1; an empty dictionary writes
		// nothing, leaving any earlier string in place.
		if (_songAssessments.Count > 0)
		{
			var output = string.Empty;

			var assessmentKeys = new List<string>();

			foreach (var key in _songAssessments.Keys)
			{
				assessmentKeys.Add(key);
				assessmentKeys.Add(_songAssessments[key].ToString());
			}

			output = string.Join(",", assessmentKeys.ToArray());

			PlayerPrefs.SetString(SELF_ASSESSMENT_KEY, output);
		}
		else
		{
			Debug.Log("No assessments to save.");
		}
	}

	private void RestoreAssessments()
	{
		if (!_assessmentsLoaded && PlayerPrefs.HasKey(SELF_ASSESSMENT_KEY))
		{
			var input = PlayerPrefs.GetString(SELF_ASSESSMENT_KEY);

			if (input != string.Empty)
			{
				var assessmentKeys = input.Split(',');
				// An odd or too-short item count aborts the whole load and leaves the flag unset,
				// so a later Reload tries again.
				if (assessmentKeys.Length < 2 || assessmentKeys.Length % 2 != 0)
				{
					Debug.LogError("Cannot continue. Assessment count is wrong: " + assessmentKeys.Length);
					return;
				}

				for (int i = 0; i < assessmentKeys.Length; i += 2)
				{
					int assessmentScore;
					if (int.TryParse(assessmentKeys[i + 1], out assessmentScore))
					{
						// A song id appearing twice in the string makes Add throw, because the
						// dictionary already holds it.
						_songAssessments.Add(assessmentKeys[i], assessmentScore);
					}
					else
					{
						// An unparsable score skips just that pair, and the load still counts as
						// done.
						Debug.LogError("Failed trying to parse saved assessmentscore: " + assessmentKeys[i + 1]);
					}
				}

				_assessmentsLoaded = true;
			}
			else
			{
				Debug.Log("No assessment data.");
			}
		}
	}
}
