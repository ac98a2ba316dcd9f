/*
 * Runs the song-list filter popup. TogglePopup slides the panel and fades a dimmed backdrop over
 * 0.3 seconds, disables a set of other controls while the popup is open and restores their earlier
 * state on close, then raises an open/closed event. Chord toggles report user changes through
 * onChordFilterChanged. ResetChordFilter and SetChordFilter change toggles from code with that
 * event muted by the shouldFireEvents flag. A sort switch forwards grouping changes to the
 * SongListController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterPopup : MonoBehaviour {

    [System.Serializable]
    public class OnChordFilterChanged : UnityEngine.Events.UnityEvent<string, bool> { }

    [System.Serializable]
    public class OnChordFilterPopupOpen : UnityEngine.Events.UnityEvent<bool> { }

    public Image backgroundFade;
    public RectTransform popupTransform;
    public Text foundSongsAmountText;
    public NaviButton filterButton;
    public Slider sortSlider;
    public Switch sortSwitch;
    public SongListController songListController;
    public GameObject proOnlyToggle;
    public Selectable[] disableWhenFilterOpen;

    /// <summary>
    /// chordToToggleIndex maps minor chords to indexes 7 to 13, so using any minor chord needs at
    /// least 14 toggles assigned here.
    /// </summary>
    public Toggle[] chordToggles = new Toggle[7];

    public OnChordFilterChanged onChordFilterChanged;
    public OnChordFilterPopupOpen onChordFilterPopupOpen;

    /// <summary>
    /// Cleared while PerformWithoutFiringEvents runs, so toggle changes made from code are not
    /// echoed back through onChordFilterChanged.
    /// </summary>
    private bool shouldFireEvents = true;

    private const float animationDuration = 0.3f;

    /// <summary>
    /// Interactable flags of disableWhenFilterOpen, taken when the popup opens and indexed in
    /// parallel with that array; they are restored on close.
    /// </summary>
    private bool[] interactableStates;

    private bool popupOn;

    private static Dictionary<string, int> chordToToggleIndex = new Dictionary<string, int> {
        { "C", 0 }, { "D", 1 }, { "E", 2 }, { "F", 3 }, { "G", 4 }, { "A", 5 }, { "B", 6 },
        { "Cm", 7 }, { "Dm", 8 }, { "Em", 9 }, { "Fm", 10 }, { "Gm", 11 }, { "Am", 12 }, { "Bm", 13 }
    };

    public void TogglePopup() {
        TogglePopup(!popupOn);
    }

    public void TogglePopup(bool enabled) {
        // Returning early when already in the requested state means repeated calls don't restart
        // the animations. It also keeps the saved states from being overwritten with the disabled
        // ones.
        if (enabled == popupOn) {
            return;
        }

        popupOn = enabled;

        if (filterButton != null) {
            filterButton.SetPressed(popupOn);
        }

        // Stops any animation still running from an earlier toggle, so two coroutines never drive
        // the same backdrop and panel at once.
        StopAllCoroutines();
        StartCoroutine(FadeBackground(popupOn));
        StartCoroutine(AnimatePopup(popupOn));

        if (popupOn) {
            // The array is reallocated only when the number of controls changes. States are
            // captured here, before the loop below disables them.
            if (interactableStates == null
                    || interactableStates.Length != disableWhenFilterOpen.Length) {
                interactableStates = new bool[disableWhenFilterOpen.Length];
            }
            for (int i = 0; i < disableWhenFilterOpen.Length; i++) {
                Selectable selectable = disableWhenFilterOpen[i];
                // NaviButton has its own naviInteractable flag, so that flag is read and written
                // instead of the Selectable one. The exact type check sends subclasses of
                // NaviButton to the plain flag.
                if (selectable.GetType() == typeof(NaviButton)) {
                    interactableStates[i] = ((NaviButton) selectable).naviInteractable;
                } else {
                    interactableStates[i] = selectable.interactable;
                }
            }
        }

        // Runs on both open and close. Opening makes every control non-interactable; closing
        // restores each saved state, so a control that was already disabled before opening stays
        // disabled.
        for (int i = 0; i < disableWhenFilterOpen.Length; i++) {
            Selectable selectable = disableWhenFilterOpen[i];
            if (selectable.GetType() == typeof(NaviButton)) {
                ((NaviButton) selectable).naviInteractable = !popupOn && interactableStates[i];
            } else {
                selectable.interactable = !popupOn && interactableStates[i];
            }
        }

        if (popupOn) {
            MellevelAnalytics.Instance().FlurryLogEvent(
                    "Opened filter popup in songlist", (string[]) null);
        }

        onChordFilterPopupOpen.Invoke(popupOn);
    }

    // Use this for initialization
    void Start() {
        if (sortSwitch != null) {
            sortSwitch.IsOn = false;
        }

        // The pro-only toggle is hidden when chord levels are off in app settings.
        if (!AppSettings.Instance().useChordLevels) {
            proOnlyToggle.SetActive(false);
        }
    }

    public void SortSwitchClicked() {
        songListController.OnGroupingChanged(!sortSwitch.IsOn);
    }

    public void SetFoundSongs(int count) {
        foundSongsAmountText.text = string.Format("{0}", count);
    }

    public void ResetChordFilter() {
        PerformWithoutFiringEvents(() => {
            foreach (Toggle t in chordToggles) {
                t.isOn = true;
            }
        });
    }

    public void SetChordFilter(string chord, bool isOn) {
        if (chordToToggleIndex.ContainsKey(chord)) {
            PerformWithoutFiringEvents(() => {
                int index = chordToToggleIndex[chord];
                chordToggles[index].isOn = isOn;
            });
        }
    }

    /// <summary>
    /// Restores the previous flag instead of setting it to true, so nested calls stay muted until
    /// the outermost one finishes.
    /// </summary>
    private void PerformWithoutFiringEvents(System.Action action) {
        bool prevShouldFire = shouldFireEvents;
        shouldFireEvents = false;
        action.Invoke();
        shouldFireEvents = prevShouldFire;
    }

    /// <summary>
    /// Each chord toggle calls this with its chord name, and the current isOn is read from the
    /// toggle at that chord's index. A name missing from the map throws here, while SetChordFilter
    /// skips it.
    /// </summary>
    public void OnChordToggleChanged(string chord) {
        if (shouldFireEvents) {
            int index = chordToToggleIndex[chord];
            bool isOn = chordToggles[index].isOn;
            onChordFilterChanged.Invoke(chord, isOn);
        }
    }

    /// <summary>
    /// Backdrop alpha moves linearly between 0 and 0.6 over animationDuration. For example, at 0.15
    /// s while showing, alpha is 0.6 * 0.5 = 0.3.
    /// </summary>
    private IEnumerator FadeBackground(bool show) {
        backgroundFade.gameObject.SetActive(true);

        Color c = backgroundFade.color;
        if (show) {
            c.a = 0.0f;
        } else {
            c.a = 0.6f;
        }
        backgroundFade.color = c;

        float elapsed = 0.0f;
        while (elapsed < animationDuration) {
            elapsed += Time.deltaTime;

            if (show) {
                c.a = 0.6f * (elapsed / animationDuration);
            } else {
                c.a = 0.6f - 0.6f * (elapsed / animationDuration);
            }

            backgroundFade.color = c;
            yield return null;
        }

        // The backdrop stays active after showing and is turned off only when a fade-out has run
        // through.
        if (!show) {
            backgroundFade.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Showing slides the panel from one panel height above its rest position down to zero, and
    /// hiding slides it back up. SmoothStep eases the movement between the two ends.
    /// </summary>
    private IEnumerator AnimatePopup(bool show) {
        popupTransform.gameObject.SetActive(true);

        float height = popupTransform.rect.height;
        if (show) {
            popupTransform.localPosition = new Vector3(0.0f, height, 0.0f);
        } else {
            popupTransform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        }

        float elapsed = 0.0f;
        while (elapsed < animationDuration) {
            elapsed += Time.deltaTime;

            if (show) {
                popupTransform.localPosition = new Vector3(
                        0.0f, Mathf.SmoothStep(height, 0.0f, elapsed / animationDuration), 0.0f);
            } else {
                popupTransform.localPosition = new Vector3(
                        0.0f, Mathf.SmoothStep(0.0f, height, elapsed / animationDuration), 0.0f);
            }

            yield return null;
        }

        if (!show) {
            popupTransform.gameObject.SetActive(false);
        }
    }
}
