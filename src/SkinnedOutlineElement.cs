using UnityEngine;
using UnityEngine.UI;

// Application asset editor forces me to pay attention to this.
// In real smart IDEs you can just ignore this warning.
#pragma warning disable 0649

/// <summary>
/// Used for skinned elements that just change color.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class SkinnedOutlineElement : MonoBehaviour 
{
    /// <summary>
    /// A color selected from a color palette that is defined by the skins whose pointer can be stored by this component's GameObject.
    /// </summary>
    public SkinManager.SkinnedColor color;

    Outline[] _outlines;
    private Color _color;

    void Awake()
    {
        _outlines = GetComponents<Outline>();
        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }
        OnSkinWasChanged();
    }

    public void OnSkinWasChanged()
    {
        _color = SkinManager.Instance.GetColor(color);
        if (_outlines == null)
        {
            _outlines = GetComponents<Outline>();
        }
        for (int i = 0; i < _outlines.Length; i++)
        {
            if (color != SkinManager.SkinnedColor.Preserve)
            {
                _outlines[i].enabled = _color.a > 0.0f;
                _outlines[i].effectColor = _color;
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
