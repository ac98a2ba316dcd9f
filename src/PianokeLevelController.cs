/*
 * Lets the player choose one of four skill levels, shows that choice in the level list, and
 * publishes the matching level to the player profile. The chosen skill string is kept by
 * GuitarDiaryManager and turned into a level through SkillToPianokeLevel. Notify then writes
 * "pianoke_level" and the note ranges that are enabled. PianokeLevelObserver reads the same key.
 * Awake fills in descriptions and device-specific icons, and Start syncs the toggle, the highlight
 * and the profile to the stored level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PianokeLevelController : MonoBehaviour
{
    public const string PianokeLevelBeginnerPlus = PianokeUserData.UserLevelBeginnerPlus;

    [System.Serializable]
    public struct LevelItem
    {
        public Toggle toggle;
        public Image icon;
        public Image detail;
        public Text title;
        public Text description;
    }

    [System.Serializable]
    public enum PianokeLevel {
        SingleFingerWhiteKeys,
        SingleFingerAllKeys,
        DoubleFingerWhiteKeys,
        DoubleFingerAllKeys,
        RightHandWhiteKeys,
        RightHandAllKeys,
        BothHandsWhiteKeys,
        BothHandsAllKeys
    };

    /// <summary>
    /// Chord list offered by the "AllKeys" levels; the observer chooses between this and
    /// EasyChords.
    /// </summary>
    public static readonly List<string> AllChords = new List<string>
    {
        "A", "B", "C", "D", "E", "F", "G",
        "Am", "Bm", "Cm", "Dm", "Em", "Fm", "Gm"
    };

    public static readonly List<string> EasyChords = new List<string>
    {
        "Am", "C", "Dm", "Em", "F", "G"
    };

    [SerializeField]
    LevelItem[] levelItems;

    [SerializeField]
    UnityEngine.Sprite[] phoneIcons;

    [SerializeField]
    UnityEngine.Sprite[] tabletIcons;

    [SerializeField]
    Color normalColor;

    [SerializeField]
    Color highlightColor;

    [SerializeField]
    GameObject backButtonReference;

    /// <summary>
    /// Maps each skill string to a level. Only four of the eight levels can be reached from here,
    /// and "Advanced" depends on the device.
    /// </summary>
    static Dictionary<string, PianokeLevel> skillToPianokeLevel;
    static Dictionary<string, PianokeLevel> SkillToPianokeLevel {
        get
        {
            if (skillToPianokeLevel == null)
            {
                // Built once on first access, so the tablet check is made a single time and its
                // result is cached for the rest of the run.
                skillToPianokeLevel = new Dictionary<string, PianokeLevel>
                {
                    { "Beginner", PianokeLevel.SingleFingerWhiteKeys },
                    { "Beginner+", PianokeLevel.DoubleFingerWhiteKeys },
                    { "Intermediate", PianokeLevel.RightHandWhiteKeys },
                    { "Advanced", UseTabletLayout ? PianokeLevel.BothHandsAllKeys : PianokeLevel.RightHandAllKeys }
                };
            }
            return skillToPianokeLevel;
        }
    }

    /// <summary>
    /// Position of each skill's row in levelItems, used by Awake, UpdateToggle and UpdateDisplay.
    /// </summary>
    static readonly Dictionary<string, int> skillToIndex = new Dictionary<string, int>
    {
        { "Beginner", 0 },
        { "Beginner+", 1 },
        { "Intermediate", 2 },
        { "Advanced", 3 }
    };

    /// <summary>
    /// Finger counts used by FingerCountForRangeForLevel; every hand-based level counts as 3.
    /// </summary>
    static readonly Dictionary<PianokeLevel, int> LevelToFingerCount = new Dictionary<PianokeLevel, int> {
        { PianokeLevel.SingleFingerWhiteKeys, 1 },
        { PianokeLevel.SingleFingerAllKeys, 1 },
        { PianokeLevel.DoubleFingerWhiteKeys, 2 },
        { PianokeLevel.DoubleFingerAllKeys, 2 },
        { PianokeLevel.RightHandWhiteKeys, 3 },
        { PianokeLevel.RightHandAllKeys, 3 },
        { PianokeLevel.BothHandsWhiteKeys, 3 },
        { PianokeLevel.BothHandsAllKeys, 3 }
    };

    static bool UseTabletLayout {
        get { return DevicePolicy.IsIpad; }
    }

    public static PianokeLevel CurrentLevel {
        // Throws KeyNotFoundException if the stored skill string is not one of the four keys.
        get { return SkillToPianokeLevel[GuitarDiaryManager.Instance().UserLevel]; }
    }

    /// <summary>
    /// Range 0 always gives 1 finger. Any other range uses the table, so range 1 with
    /// RightHandAllKeys gives 3.
    /// </summary>
    public static int FingerCountForRangeForLevel(int range, PianokeLevel level) {
        return range == 0 ? 1 : LevelToFingerCount[level];
    }

    /// <summary>
    /// The order matters: the level is stored first, so CurrentLevel, the display and Notify all
    /// see the new value. After that, the back button is clicked automatically if it is showing.
    /// </summary>
    public void SetSkillLevel(string level) {
        GuitarDiaryManager.Instance().SetReportedLevel(level);
        Debug.Log("Selected Pianoke Level " + CurrentLevel + "\n");
        MellevelAnalytics.Instance().MixpanelLogEvent(
            "Selected Pianoke Level", new Dictionary<string, object>{
                {"Level", CurrentLevel.ToString()}
            });
        UpdateDisplay();
        Notify();

        if (backButtonReference != null && backButtonReference.activeInHierarchy) {
            backButtonReference.GetComponent<Button>().onClick.Invoke();
        }
    }

    void Awake() {
        // Descriptions depend on the skillToIndex positions, so levelItems must have at least four
        // entries, in that order.
        levelItems[skillToIndex["Beginner"]].description.text =
            "Playing easy songs with single finger";
        levelItems[skillToIndex["Beginner+"]].description.text =
            "Playing easy songs with two fingers";
        levelItems[skillToIndex["Intermediate"]].description.text =
            UseTabletLayout ? "Playing right hand with white keys only" : "Playing songs with white keys only";
        levelItems[skillToIndex["Advanced"]].description.text =
            UseTabletLayout ? "Playing both hands with all keys" : "Playing all songs with all keys";

        for (int i = 0; i < levelItems.Length; i++)
        {
            // The icon arrays are read by the same index as levelItems and must be at least as
            // long.
            levelItems[i].icon.sprite = UseTabletLayout ? tabletIcons[i] : phoneIcons[i];
        }
    }

	void Start()
	{
        UpdateToggle();
        UpdateDisplay();
        Notify();
    }

    void UpdateToggle() {
        int index = skillToIndex[GuitarDiaryManager.Instance().UserLevel];
        // Turns on the row for the stored skill so the list matches what was saved earlier.
        levelItems[index].toggle.Set(true, false);
    }

    void UpdateDisplay() {
        int active = skillToIndex[GuitarDiaryManager.Instance().UserLevel];
        for (int i = 0; i < levelItems.Length; i++) {
            // The active row is highlighted; the detail images of other rows go back to white
            // rather than normalColor.
            levelItems[i].icon.color = i == active ? highlightColor : normalColor;
            levelItems[i].detail.color = i == active ? highlightColor : Color.white;
            levelItems[i].description.color = i == active ? highlightColor : normalColor;
        }
    }

    void Notify() {
        // Written as the enum's integer value; the observer casts it back to the enum.
        PlayerProfile.SetProperty("pianoke_level", (int)CurrentLevel);
        switch (CurrentLevel) {
            case PianokeLevel.SingleFingerWhiteKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.SingleFingerAllKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.DoubleFingerWhiteKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.DoubleFingerAllKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.RightHandWhiteKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.RightHandAllKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {false, true});
            break;
            case PianokeLevel.BothHandsWhiteKeys:
                // Only the both-hands levels enable the first range; every other level enables
                // only the second.
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {true, true});
            break;
            case PianokeLevel.BothHandsAllKeys:
                PlayerProfile.SetBoolList("enabled_note_ranges", new bool[] {true, true});
            break;
        }
    }
}
