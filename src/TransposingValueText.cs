/*
 * Shows the current song's transpose state in the sibling Text as one of three configurable words.
 * Awake caches the Text before OnEnable reads CurrentSong.song, and SetTransposingText can also be
 * called later. A TransposeType other than the three handled leaves the text unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TransposingValueText : MonoBehaviour {

    private Text transposingText;
    public string normalText = "NORMAL";
    public string upText = "HIGH";
    public string downText = "LOW";

    private void Awake() {
        transposingText = GetComponent<Text>();
    }

    void OnEnable() {
        SetTransposingText(CurrentSong.song.selectedTranspose);
    }

    public void SetTransposingText(TransposeType type) {
        if(transposingText != null) {
            switch(type) {
                case TransposeType.Normal:
                    transposingText.text = normalText;
                    break;
                case TransposeType.TransposedUp:
                    transposingText.text = upText;
                    break;
                case TransposeType.TransposedDown:
                    transposingText.text = downText;
                    break;
            }
        }
    }
}
