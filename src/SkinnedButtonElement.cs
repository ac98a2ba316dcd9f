using UnityEngine;
using UnityEngine.UI;

// Application asset editor forces me to pay attention to this.
// In real smart IDEs you can just ignore this warning.
#pragma warning disable 0649

/// <summary>
/// Used for UI buttons whose appearance is controlled by the currently active skin.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class SkinnedButtonElement : MonoBehaviour
{
    /// <summary>
    /// The name of the element in the skin sprites.
    /// </summary>
    public string elementName;

    /// <summary>
    /// A color selected from a color palette that is defined by the skins whose pointer can be stored by this component's GameObject.
    /// </summary>
    public SkinManager.SkinnedColor skinnedNormalColor;
    public SkinManager.SkinnedColor skinnedHighlightedColor;
    public SkinManager.SkinnedColor skinnedPressedColor;
    public SkinManager.SkinnedColor skinnedDisabledColor;

    private ColorBlock colors;
    private Image image;

    void Awake()
    {
        image = GetComponent<Image>();
        colors = GetComponent<Button>().colors;
        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }
        OnSkinWasChanged();
    }

    public void OnSkinWasChanged()
    {
        image.sprite = SkinManager.Instance.GetSpriteForElement(elementName);
        if (image.sprite == null || image.sprite.name == "transparent")
        {
            image.enabled = false;
        }
        else
        { 
            image.enabled = true;
        }

        if (skinnedNormalColor != SkinManager.SkinnedColor.Preserve)
        {
            colors.normalColor = SkinManager.Instance.GetColor(skinnedNormalColor);
            colors.highlightedColor = SkinManager.Instance.GetColor(skinnedHighlightedColor);
            colors.pressedColor = SkinManager.Instance.GetColor(skinnedPressedColor);
            colors.disabledColor = SkinManager.Instance.GetColor(skinnedDisabledColor);
            GetComponent<Button>().colors = colors;
        }
    }

    public void ClearReference()
    {
        image.sprite = null;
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
