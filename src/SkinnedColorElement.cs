using UnityEngine;
using UnityEngine.UI;

// Application asset editor forces me to pay attention to this.
// In real smart IDEs you can just ignore this warning.
#pragma warning disable 0649

/// <summary>
/// Used for skinned elements that just change color.
/// </summary>
[ExecuteInEditMode]
public class SkinnedColorElement : MonoBehaviour
{
    /// <summary>
    /// A color selected from a color palette that is defined by the skins whose pointer can be stored by this component's GameObject.
    /// </summary>
    public SkinManager.SkinnedColor color;

    Image _image;
    Text _text;
    private Color _color;

    void Awake()
    {
        _image = GetComponent<Image>();
        _text = GetComponent<Text>();
        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }
        OnSkinWasChanged();
    }

    public void OnSkinWasChanged()
    {
        if (_image == null)
        {
            _image = GetComponent<Image>();
        }
        if (_text == null)
        {
            _text = GetComponent<Text>();
        }
        if (color != SkinManager.SkinnedColor.Preserve)
        {
            if (_image != null)
            {
                _image.color = SkinManager.Instance.GetColor(color);
            }
            if (_text != null)
            {
                _text.color = SkinManager.Instance.GetColor(color);
            }
        }
    }

    void OnDestroy()
    {
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }
}
