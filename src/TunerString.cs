/*
 * Colours a string graphic. Every active Image and UILineRenderer on this object or beneath it
 * gets highlightColor or normalColor, and Start applies the serialized flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class TunerString : MonoBehaviour {
    [SerializeField]
    private bool highlight;
    public Color normalColor = new Color(0.4431373f, 0.4431373f, 0.4431373f);
    public Color highlightColor =  new Color(0.3921569f, 0.9254902f, 0.8705882f);

    // Use this for initialization
    private void Start() {
        this.ForceRefresh();
    }

    public bool isHighlighted {
        get {
            return this.highlight;
        }
    }

    public void ForceRefresh() {
        this.SetHighlight(this.highlight);
    }

    public void SetHighlight(bool highlight) {
        this.highlight = highlight;
        // Components found here are recoloured, but children added later keep their colour until
        // ForceRefresh runs.
        foreach (Image image in GetComponentsInChildren<Image>()) {
            image.color = highlight ? highlightColor : normalColor;
        }

        foreach (UILineRenderer line in GetComponentsInChildren<UILineRenderer>()) {
            line.color = highlight ? highlightColor : normalColor;
        }
    }
}
