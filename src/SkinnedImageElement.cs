using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Used for UI Images whose appearance is controlled by the currently active skin.
/// This is most useful for controlling the appearance of UI buttons.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class SkinnedImageElement : MonoBehaviour
{
    /// <summary>
    /// The name of the element in the skin sprites.
    /// </summary>
    public string elementName;

    /// <summary>
    /// A color selected from a color palette that is defined by the skins whose pointer can be stored by this component's GameObject.
    /// </summary>
    public SkinManager.SkinnedColor color;

    Image _image;
    bool _setSprite;
    Sprite _sprite;
    private Color _color;

    void Awake()
    {
        _image = GetComponent<Image>();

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
        _image.sprite = SkinManager.Instance.GetSpriteForElement(elementName);
        if (_image.sprite == null || _image.sprite.name == "transparent")
        {
            _image.enabled = false;
        }
        else
        {
            _image.enabled = true;
        }

        if (color != SkinManager.SkinnedColor.Preserve)
        {
            _image.color = SkinManager.Instance.GetColor(color);
        }
    }

    public void ClearReference()
    {
        _image.sprite = null;
    }

    void OnDestroy()
    {
        ClearReference();
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }
}
