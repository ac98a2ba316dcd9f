/*
 * Drives per-knob hints for a string tuner from four parallel arrays of objects, one entry per
 * knob. Selection and in-tune callbacks move each knob through its KnobState. A looping coroutine
 * blinks the next untouched knob, and a one-shot coroutine flashes all correct markers once every
 * knob is correct. Visibility is set through image alpha and text colours, not by activating
 * objects.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Peldevio.Utility.Collections;

public class TunerHintDisplay : MonoBehaviour {
  /// <summary>
  /// Pristine knobs have never been selected, Touched ones have, and Correct ones were reported in
  /// tune.
  /// </summary>
  private enum KnobState {
    Pristine,
    Touched,
    Correct
  }

  [SerializeField]
  private GameObject[] Highlights;
  [SerializeField]
  private GameObject[] CorrectMarkers;
  [SerializeField]
  private GameObject[] RotateIndicators;
  [SerializeField]
  private TunerString[] TunerStrings;
  [SerializeField]
  private ToggleHighlightText[] TextHighlighters;
  [SerializeField]
  private ToggleGroup KnobToggleGroup;
  [SerializeField]
  private Color ColorPassive;
  [SerializeField]
  private Color ColorActive;
  [SerializeField]
  private Color ColorHighlight;
  [SerializeField]
  private Color ColorCorrect;

  public UnityEngine.Events.UnityEventWithBool onAllInTuneChanged;
  public UnityEngine.Events.UnityEvent onAllInTuneFirstTime;

  private float PAUSE_SHORT = 0.25f;
  private float PAUSE_LONG = 2f;
  private int knobsCount;
  private int suggestedKnobIndex;
  private KnobState[] knobStates;
  private int currentKnobIndex = -1;
  private bool allHaveBeenInTune = false;
  private Toggle lastActiveToggle;

  private System.Collections.IEnumerator suggestionAnimator;
  private System.Collections.IEnumerator allCorrectAnimator;
  private bool isAnimatingSuggestion, isAnimatingAllCorrect;

  void Start() {
    knobsCount = Highlights.Length;

    // All arrays must match Highlights in length; otherwise Start returns without creating the
    // animators or calling Reset.
    if (CorrectMarkers.Length != knobsCount ||
      TunerStrings.Length != knobsCount ||
      TextHighlighters.Length != knobsCount ||
      RotateIndicators.Length != knobsCount) {

      UnityEngine.Debug.LogError("TunerHintDisplay: Invalid configuration");
      return;
    }

    // The suggestion enumerator is created once and reused, so restarting it resumes from where it
    // stopped instead of from the top.
    suggestionAnimator = animateSuggestion();
    allCorrectAnimator = animateAllCorrect();

    Reset();
  }

  public void SetInTune(bool inTune) {
    // Marking a knob correct requires a selected knob; any other case clears the correct markers
    // and shows the rotate hint for the current knob.
    if (inTune && currentKnobIndex >= 0) {
      markKnobAsCorrect(currentKnobIndex);
      allRotateIndicatorsOff();
      startSuggesting();
    } else {
      allCorrectMarkersOff();
      currentRotateIndicatorOn();
    }
  }

  public void OnTargetStringSelected(int stringIndex) {
    // Once a string is picked, the toggle group may no longer be switched off entirely.
    KnobToggleGroup.allowSwitchOff = false;
    currentKnobIndex = stringIndex;
    stopSuggesting();
    allCorrectMarkersOff();
    allRotateIndicatorsOff();
    touchKnob(currentKnobIndex);
    updateSuggestion();
  }

  public void OnTuneOffsetChanged(float tuneOffset) {
    if (Mathf.Abs(tuneOffset) > TunerGuide.OFFSET_THRESHOLD) {
      currentRotateIndicatorOn();
    }
  }

  public void OnTunerModeChanged(int tunerMode) {
    reset((TunerMode)tunerMode);
  }

  public void Reset() {
    currentKnobIndex = -1;
    reset(TunerMode.Manual);
  }

  private void reset(TunerMode tunerMode) {
    knobStates = new KnobState[knobsCount];

    for (int i = 0; i < knobsCount; i++) {
      // In Manual mode every knob except the current one becomes Pristine; in other modes all
      // knobs count as Touched, so nothing is suggested.
      knobStates[i] = tunerMode == TunerMode.Manual && currentKnobIndex != i ? KnobState.Pristine : KnobState.Touched;
      correctMarkerOff(i);
      rotateIndicatorOff(i);
      knobOff(i);
      setStringColor(i, tunerMode == TunerMode.Manual ? ColorPassive : ColorActive);
    }

    stopSuggesting();

    if (tunerMode == TunerMode.Manual) {
      updateSuggestion();
      if (currentKnobIndex < 0) {
        // Remembers the active toggle before clearing the group, so Reference mode can restore it
        // later.
        if (KnobToggleGroup.AnyTogglesOn()) lastActiveToggle = KnobToggleGroup.ActiveToggles().First();
        KnobToggleGroup.allowSwitchOff = true;
        KnobToggleGroup.SetAllTogglesOff();
        startSuggesting();
      }
    } else if (tunerMode == TunerMode.Reference && currentKnobIndex == -1) {
      if (lastActiveToggle != null) {
        lastActiveToggle.Set(true);
        lastActiveToggle = null;
      }
      KnobToggleGroup.allowSwitchOff = false;
    }
  }

  private void updateSuggestion() {
    // Picks the first Pristine knob after the current one, wrapping to the start. With six knobs,
    // current 4 and Pristine knobs at 1 and 5, it picks 5. If none is Pristine, the old suggestion
    // stays.
    for (int i = currentKnobIndex + 1; i < knobsCount; i++) {
      if (knobStates[i] == KnobState.Pristine) {
        suggestedKnobIndex = i;
        return;
      }
    }
    for (int i = 0; i < currentKnobIndex; i++) {
      if (knobStates[i] == KnobState.Pristine) {
        suggestedKnobIndex = i;
        return;
      }
    }
  }

  private void startSuggesting() {
    if (isAnimatingSuggestion) {
      return;
    }
    if (allInTune()) {
      return;
    }

    // Coroutines cannot start on an inactive object, so the flag stays false and a later call can
    // try again.
    if (gameObject.activeInHierarchy) {
      isAnimatingSuggestion = true;
      StartCoroutine(suggestionAnimator);
    }
  }

  private void stopSuggesting() {
    if (suggestionAnimator != null) StopCoroutine(suggestionAnimator);
    isAnimatingSuggestion = false;
    allKnobsOff();
  }

  /// <summary>
  /// Loops forever: it waits 2 s, then gives two 0.25 s blinks, so each cycle lasts 2.75 s.
  /// </summary>
  private System.Collections.IEnumerator animateSuggestion() {
    while (true) {
      yield return new WaitForSeconds(PAUSE_LONG);
      suggestedKnobOn();
      yield return new WaitForSeconds(PAUSE_SHORT);
      suggestedKnobOff();
      yield return new WaitForSeconds(PAUSE_SHORT);
      suggestedKnobOn();
      yield return new WaitForSeconds(PAUSE_SHORT);
      suggestedKnobOff();
    }
  }

  private void suggestedKnobOn() {
    knobOn(suggestedKnobIndex);
  }

  private void suggestedKnobOff() {
    knobOff(suggestedKnobIndex);
  }

  private void allKnobsOff() {
    for (int i = 0; i < knobsCount; i++) {
      knobOff(i);
    }
  }

  private void allCorrectMarkersOn() {
    for (int i = 0; i < knobsCount; i++) {
      correctMarkerOn(i);
    }
  }

  private void allCorrectMarkersOff() {
    for (int i = 0; i < knobsCount; i++) {
      correctMarkerOff(i);
    }
    onAllInTuneChanged.Invoke(false);
  }

  private void currentRotateIndicatorOn() {
    if (currentKnobIndex >= 0) {
      rotateIndicatorOn(currentKnobIndex);
    }
  }

  private void allRotateIndicatorsOff() {
    for (int i = 0; i < knobsCount; i++) {
      rotateIndicatorOff(i);
    }
  }

  private void touchKnob(int ind) {
    if (knobStates[currentKnobIndex] == KnobState.Pristine) {
      knobStates[currentKnobIndex] = KnobState.Touched;
    }
    setStringColor(ind, ColorActive);
  }

  private void markKnobAsCorrect(int ind) {
    knobStates[ind] = KnobState.Correct;
    correctMarkerOn(ind);

    if (allInTune()) {
      if (isAnimatingAllCorrect) {
        return;
      }
      isAnimatingAllCorrect = true;
      stopSuggesting();
      if (allCorrectAnimator != null) StopCoroutine(allCorrectAnimator);
      if (gameObject.activeInHierarchy) {
        // A fresh enumerator is made each time, so the flash always starts from its beginning.
        allCorrectAnimator = animateAllCorrect();
        StartCoroutine(allCorrectAnimator);
      }
      onAllInTuneChanged.Invoke(true);
      // The first-time event fires at most once per component, because Reset never clears this
      // flag.
      if (!allHaveBeenInTune) {
        allHaveBeenInTune = true;
        onAllInTuneFirstTime.Invoke();
      }
    }
  }

  private bool allInTune() {
    for (int i = 0; i < knobsCount; i++) {
      if (knobStates[i] != KnobState.Correct) return false;
    }
    return true;
  }

  private System.Collections.IEnumerator animateAllCorrect() {
    allCorrectMarkersOn();
    yield return new WaitForSeconds(PAUSE_LONG);
    // Turning the markers off also raises onAllInTuneChanged(false).
    allCorrectMarkersOff();
    isAnimatingAllCorrect = false;
  }

  private void knobOn(int ind) {
    toggle(Highlights[ind], true);
    setTextColors(ind, ColorHighlight, ColorHighlight);
  }

  private void knobOff(int ind) {
    toggle(Highlights[ind], false);
    resetText(ind);
  }

  private void correctMarkerOn(int ind) {
    toggle(CorrectMarkers[ind], true);
    setTextColors(ind, ColorCorrect, ColorCorrect);
  }

  private void correctMarkerOff(int ind) {
    toggle(CorrectMarkers[ind], false);
    resetText(ind);
  }

  private void rotateIndicatorOn(int ind) {
    toggle(RotateIndicators[ind], true);
  }

  private void rotateIndicatorOff(int ind) {
    toggle(RotateIndicators[ind], false);
  }

  /// <summary>
  /// Changes only the Image alpha, so the object stays active; each object needs an Image
  /// component.
  /// </summary>
  private void toggle(GameObject go, bool toggleOn) {
    float alpha = toggleOn ? 1f : 0f;
    var img = go.GetComponent<Image>();
    var c = img.color;
    c.a = alpha;
    img.color = c;
  }

  private void resetText(int ind) {
    // The normal text colour shows whether the knob was ever touched; the selected colour is
    // always the highlight.
    Color color = knobStates[ind] == KnobState.Pristine ? ColorPassive : ColorActive;
    setTextColors(ind, color, ColorHighlight);
  }

  private void setTextColors(int ind, Color normal, Color selected) {
    var hl = TextHighlighters[ind];
    hl.normal = normal;
    hl.selected = selected;
    hl.ForceRefresh();
  }

  private void setStringColor(int ind, Color color) {
    var s = TunerStrings[ind];
    s.normalColor = color;
    s.highlightColor = ColorHighlight;
    s.ForceRefresh();
  }
}
