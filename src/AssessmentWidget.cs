/*
 * Shows a rating as a row of images and lets the user set it with buttons. Button b sets the
 * rating to b+1, and clicking the current rating clears it to -1. Images below the rating get the
 * enabled skin sprite tinted with the rating's color, and the rest get the disabled sprite in
 * white. The row is redrawn on each change and on each skin change.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class AssessmentWidget : MonoBehaviour
{
    public string enabledSpriteName;
    public string disabledSpriteName;
    public List<Image> images;
    public List<Button> buttons;
    public UnityEventWithInt onValueChanged;
    int value;
    public int Value
    {
        get
        {
            return value;
        }
        set
        {
            if (value != this.value)
            {
                this.value = value;
                UpdateDisplay();
            }
        }
    }
    void Start()
    {
        SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        UpdateDisplay();
        for (int b = 0; b < buttons.Count; b++)
        {
            // Copied on each iteration so each listener keeps its own rating; the loop variable b
            // is shared by all the lambdas.
            int assessment = b + 1;
            buttons[b].onClick.AddListener(() =>
            {
                Value = Value != assessment ? assessment : -1;
                onValueChanged.Invoke(Value);
            });
        }
    }
    void OnDestroy()
    {
        if (SkinManager.Instance != null)
        {
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
        }
    }
    public void OnSkinWasChanged()
    {
        if (SelfAssessmentManager.Instance != null)
        {
            UpdateDisplay();
        }
    }
    void UpdateDisplay()
    {
        Color color = SelfAssessmentManager.Instance.GetColorForValue(Value);
        for (int b = 0; b < images.Count; b++)
        {
            images[b].sprite = b < Value ? SkinManager.Instance.GetSpriteForElement(enabledSpriteName) : SkinManager.Instance.GetSpriteForElement(disabledSpriteName);
            images[b].color = b < Value ? color : Color.white;
        }
    }
}
