/*
 * Shows the chord symbol sprite for the chord name, setting it in Start and again whenever
 * SkinManager reports a skin change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ChordLabelImage : MonoBehaviour
{
    public string chord;

    Image _image;

    void Start()
    {
        _image = GetComponent<Image>();

        SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        OnSkinWasChanged();
    }

    void OnDestroy()
    {
        if (SkinManager.Instance != null)
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
    }

    public void OnSkinWasChanged()
    {
        _image.sprite = ChordMediaManager.ChordSymbolForChord(chord);
    }
}
