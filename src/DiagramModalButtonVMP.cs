/// <summary>
/// Shows choices indexed by the progress tab's time scale and refreshes the label on enable after
/// Start; picking an option sets that scale, while the current scale is disabled in the popup.
/// </summary>
public class DiagramModalButtonVMP : ChoicePopupButton {

    ProgressTab _progressTab;
    bool _initialized = false;

    // Use this for initialization
    void Start() {
        _progressTab = FindObjectOfType<ProgressTab>();
        currentChoice.text = choices[_progressTab.GetTimeScale()];
        _initialized = true;
    }

    //update time scale when we enable this dialog
    void OnEnable() {
        // Skipped until Start has found the progress tab, since OnEnable runs first.
        if (_initialized) {
            currentChoice.text = choices[_progressTab.GetTimeScale()];
        }
    }

    public override void ChangeChoice() {
        disabledChoices = new int[] { _progressTab.GetTimeScale() };
        base.ChangeChoice();
    }

    public override void ChoiceSelected(int selection) {
        _progressTab.SetTimescale(selection);
        base.ChoiceSelected(selection);
    }

    public override void ChoiceCancelled() {
    }
}
