/*
 * Shows one of three tuning indicators (in tune, too low, too high), an all-in-tune object, or an
 * instruction. The Offset, InTune and AllAreInTune setters update the private state and redraw,
 * and UpdateDisplay picks which objects are active.
 */
using UnityEngine;

public class TunerGuide : MonoBehaviour {
    public static readonly float OFFSET_THRESHOLD = 0.05f;
    private enum TuneState { InTune, TooLow, TooHigh }

    public GameObject inTune;
    public GameObject tooHigh;
    public GameObject tooLow;
    public GameObject allInTune;
    
    public GameObject instruction;

    public bool IsActive = true;

    public bool InTune { set {
        if (value) {
            if (State != TuneState.InTune) {
                State = TuneState.InTune;
            }
        } else {
            // An offset of exactly zero counts as too high.
            TuneState newState = offset < 0 ? TuneState.TooLow : TuneState.TooHigh;
            if (newState != State) {
                State = newState;
            }
        }
    }}

    private GameObject[] displays = new GameObject[0];
    private TuneState state = TuneState.TooLow;
    private bool allAreInTune = false;

    private float offset = 0f;

    public float Offset {
        get { return offset; }
        set {
            if (value != offset) {
                offset = value;
                if (State != TuneState.InTune) {
                  State = offset < 0 ? TuneState.TooLow : TuneState.TooHigh;
                  UpdateDisplay();
                }
            }
        }
    }

    public bool AllAreInTune { set {
        allAreInTune = value;
        UpdateDisplay();
    }}

    public void OnTargetStringSelected(int stringIndex) {
        IsActive = true;
        instruction.SetActive(false);
    }

    private void Start() {
        // The order must match the TuneState enum, because UpdateDisplay indexes this array by the
        // enum's value.
        displays = new GameObject[] { inTune, tooLow, tooHigh };
        State = TuneState.TooLow;
        UpdateDisplay();
    }

    private void OnEnable() {
        // OnEnable runs before Start, when displays is still empty, so only the optional objects
        // are toggled.
        UpdateDisplay();
    }

    private TuneState State {
        get { return state; }
        set {
            if (value != state) {
                state = value;
                UpdateDisplay();
            }
        }
    }

    private void UpdateDisplay() {
        if (IsActive) {
            if (allAreInTune) {
                hideNormalStates();
                toggleElement(allInTune, true);
            } else {
                toggleElement(allInTune, false);
                int selected = (int) State;
                // An offset inside the threshold shows the in-tune object even when the state says
                // otherwise: with -0.03 and TooLow, inTune is shown; with -0.2, tooLow is shown.
                bool showInTune = State != TuneState.InTune && Mathf.Abs(offset) <= OFFSET_THRESHOLD;
                for (int i = 0; i < displays.Length; i++) {
                    displays[i].SetActive(showInTune ? i == (int) TuneState.InTune : i == selected);
                }
            }
            toggleElement(instruction, false);
        } else {
            // When inactive, every indicator is hidden and only the instruction remains.
            toggleElement(allInTune, false);
            hideNormalStates();
            toggleElement(instruction, true);
        }
    }

    private void hideNormalStates() {
      for (int i = 0; i < displays.Length; i++) {
          displays[i].SetActive(false);
      }
    }

    private void toggleElement(GameObject go, bool active) {
      if (go != null) go.SetActive(active);
    }
}
