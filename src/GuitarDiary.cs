/*
 * Switches among four tab panels and their navigation buttons by index: it hides every tab and
 * releases every button, then shows one tab and presses its button. Tab 1 also resets unchecked
 * skill progress in the diary manager, both when switching to it and when the component is
 * re-enabled while it is current.
 */
using UnityEngine;

[System.Obsolete("This class is obsolete, please use TabNaviationController script instead")]
public class GuitarDiary : MonoBehaviour {
	public GameObject generalTab;
	public GameObject skillsTab;
	public GameObject goalsTab;
	public GameObject accountTab;
	public NaviButton generalTabButton;
	public NaviButton skillsTabButton;
	public NaviButton goalsTabButton;
	public NaviButton accountTabButton;

	private int currentTab;

	// Use this for initialization
	void Start () {
		SwitchToTab(currentTab);
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnEnable() {
		if (currentTab == 1) {
			GuitarDiaryManager.Instance().ResetUncheckedSkillProgress();
		}
	}

	/// <summary>
	/// Indexes 0 to 3 map to general, skills, goals and account; any other value leaves all tabs
	/// hidden and all buttons released.
	/// </summary>
	public void SwitchToTab(int number) {
		currentTab = number;

		generalTab.SetActive(false);
		skillsTab.SetActive(false);
		goalsTab.SetActive(false);
		accountTab.SetActive(false);

		generalTabButton.SetPressed(false);
		skillsTabButton.SetPressed(false);
		goalsTabButton.SetPressed(false);
		accountTabButton.SetPressed(false);

		switch(number) {
			case 0:
				generalTab.SetActive(true);
				generalTabButton.SetPressed(true);
				break;
			case 1:
				skillsTab.SetActive(true);
				skillsTabButton.SetPressed(true);
				GuitarDiaryManager.Instance().ResetUncheckedSkillProgress();
				break;
			case 2:
				goalsTab.SetActive(true);
				goalsTabButton.SetPressed(true);
				break;
			case 3:
				accountTab.SetActive(true);
				accountTabButton.SetPressed(true);
				break;
		}
	}
}
