using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

// Application asset editor forces me to pay attention to this.
// In real smart IDFEs you can just ignore this warning.
#pragma warning disable 0649

/// <summary>
/// Used for UI text whose appearance is controlled by the currently active skin.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class SkinnedTextElement : MonoBehaviour
{
    /// <summary>
    /// The name of the font element in the skin.
    /// </summary>
    public string elementName;

    /// <summary>
    /// Only changes the color of the text if preserveAlpha is false.
    /// </summary>
    public bool preserveColor = true;

    /// <summary>
    /// Only changes the color's alpha value if it is true. Overrides preserveColor if it is true.
    /// </summary>
    public bool preserveAlpha;

    Text _text;
    SkinManager.TextStyle _textStyle;

    void Awake()
    {
        _text = GetComponent<Text>();
        if (Application.isPlaying)
        {
            SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        }
        OnSkinWasChanged();
    }

    public void OnSkinWasChanged()
    {
        if (_text == null)
        {
            _text = GetComponent<Text>();
        }
        _textStyle = SkinManager.Instance.GetTextStyle(elementName);
        _text.font = _textStyle.font;
        if (!preserveColor)
        {
            if (preserveAlpha)
            {
                var alpha = _text.color.a;
                var color = _textStyle.fontColor;
                color.a = alpha;
                _text.color = color;
            }
            else
            {
                _text.color = _textStyle.fontColor;
            }
        }
        var outlines = GetComponents<Outline>();
        if (outlines != null)
        {
            for (int i = 0; i < outlines.Length; i++)
            {
                outlines[i].enabled = _textStyle.hasOutline;
            }
        }
        if (_textStyle.style != SkinManager.FontStyle.Preserve)
        {
            _text.text = GetTextWithStyle(_text.text, _textStyle.style);
        }
    }

    public void UpdateTextStyle()
    {
        if (_textStyle.style != SkinManager.FontStyle.Preserve)
        {
            _text.text = GetTextWithStyle(_text.text, _textStyle.style);
        }
    }

    private string GetTextWithStyle(string text, SkinManager.FontStyle style)
    {
        string prevText = text;
        var term = gameObject.GetComponent<Localize>();

        if (style == SkinManager.FontStyle.AllCaps)
        {
            text = prevText.ToUpper();
            if (term != null && term.PrimaryTermModifier != Localize.TermModification.ToUpper)
            {
                term.PrimaryTermModifier = Localize.TermModification.ToUpper;
            }
        }
        else if (style == SkinManager.FontStyle.AllLower)
        {
            text = prevText.ToLower();
            if (term != null && term.PrimaryTermModifier != Localize.TermModification.ToLower)
            {
                term.PrimaryTermModifier = Localize.TermModification.ToLower;
            }
        }
        else if (style == SkinManager.FontStyle.FirstCapital)
        {
            prevText = prevText.ToLower();
            if (prevText.Length > 1)
            {
                prevText = char.ToUpper(prevText[0]) + prevText.Substring(1);
            }
            else
            {
                prevText = prevText.ToUpper();
            }
            text = prevText;

            if (term != null && term.PrimaryTermModifier != Localize.TermModification.ToUpperFirst)
            {
                term.PrimaryTermModifier = Localize.TermModification.ToUpperFirst;
            }
        }

        return text;
    }

    void OnDestroy()
    {
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }
}
