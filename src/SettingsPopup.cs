/*
 * Opens and closes the settings panel and handles Back and Submit while sliders are in editing
 * mode. Show and Hide animate the listed objects, switch MenuStateManager's state, move the
 * selection and toggle the overlay images as raycast targets. Raycasts stay blocked until
 * SettingsAnimationFinished lifts the blocker. Each editing flag's setter also marks that it
 * changed this frame, and LateUpdate clears those marks, so SubmitPressed ignores the same submit
 * that started editing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public class SettingsPopup : MonoBehaviour {

    public GameObject[] animateWhenOpened;
    public GameObject[] disableWhenOpened;
    public bool hidden = true;

    public Image settingsOverlayFadeImage;
    public Image popupOverlayBgImage;

    public Selectable defaultSelectableOpen;
    public Selectable defaultSelectableClosed;

    public Selectable resolutionSelector;
    public Selectable volumeSelector;
    public Selectable audioQualitySelector;

    private bool _editingResolutionSlider;
    private bool _editingVolumeSlider;
    public bool editingResolutionSlider
    {
        get{
            return _editingResolutionSlider;
        }
        set{
            _editingResolutionSlider = value;
            startedEditingResolutionOnThisFrame = true;
        }
    }

    public bool editingVolumeSlider
    {
        get
        {
            return _editingVolumeSlider;
        }
        set
        {
            _editingVolumeSlider = value;
            startedEditingVolumeOnThisFrame = true;
        }
    }

    private bool _editingAudioQualitySlider;
    public bool editingAudioQualitySlider
    {
        get
        {
            return _editingAudioQualitySlider;
        }
        set
        {
            _editingAudioQualitySlider = value;
            startedEditingAudioQualityOnThisFrame = true;
        }
    }

    /// <summary>
    /// These marks last one frame: any setter assignment, true or false, sets one, and LateUpdate
    /// clears it.
    /// </summary>
    private bool startedEditingResolutionOnThisFrame = false;
    private bool startedEditingVolumeOnThisFrame = false;
    private bool startedEditingAudioQualityOnThisFrame = false;

    void LateUpdate()
    {
        if(startedEditingResolutionOnThisFrame)
        {
            startedEditingResolutionOnThisFrame = false;
        }
        if (startedEditingVolumeOnThisFrame)
        {
            startedEditingVolumeOnThisFrame = false;
        }
        if (startedEditingAudioQualityOnThisFrame)
        {
            startedEditingAudioQualityOnThisFrame = false;
        }
    }

    public void SettingsBackgroundClicked()
    {
        if(!hidden)
        {
            HideSettings();
        }
    }


    public void ShowSettings()
    {
        // The blocker stops clicks during the open animation; RaycastBlocker also drops it by
        // itself after one second if SettingsAnimationFinished is not called.
        RaycastBlocker.BlockRaycasts();

        foreach (GameObject obj in animateWhenOpened)
        {
            IAnimatedUIComponent animator = obj.GetComponent<IAnimatedUIComponent>();
            if(animator != null)
            {
                animator.Show();
            }
        }

        foreach (GameObject obj in disableWhenOpened)
        {
            obj.SetActive(false);
        }


        MenuStateManager.ChangeState = "Settings";
        // defaultSelectableOpen must be a Button, since the next line casts it to invoke its
        // onClick.
        defaultSelectableOpen.Select();

        ((Button)defaultSelectableOpen).onClick.Invoke();
        settingsOverlayFadeImage.raycastTarget = true;
        popupOverlayBgImage.raycastTarget = true;
        hidden = false;
    }

    public void SettingsAnimationFinished()
    {
        // Lifts the raycast blocker that ShowSettings and HideSettings put up.
        RaycastBlocker.EnableRaycasts();
    }

    public void HideSettings()
    {
        RaycastBlocker.BlockRaycasts();

        foreach (GameObject obj in animateWhenOpened)
        {
            IAnimatedUIComponent animator = obj.GetComponent<IAnimatedUIComponent>();
            if (animator != null)
            {
                animator.Hide();
            }
        }

        MenuStateManager.ChangeState = "MainMenu";

        settingsOverlayFadeImage.raycastTarget = false;
        popupOverlayBgImage.raycastTarget = false;
        defaultSelectableClosed.Select();
        hidden = true;
    }

    public void BackPressed()
    {
        // With no slider in editing mode, Back closes the panel; otherwise it returns focus to the
        // selector of the slider being edited, checking volume, then resolution, then audio
        // quality.
        if(!editingVolumeSlider && !editingResolutionSlider && !editingAudioQualitySlider)
        {
            HideSettings();
        }
        else
        {
            if (editingVolumeSlider)
            {
                volumeSelector.Select();
            }
            else if (editingResolutionSlider)
            {
                resolutionSelector.Select();
            }
            else if (editingAudioQualitySlider)
            {
                audioQualitySelector.Select();
            }
        }
        // All three flags are cleared through their setters either way, which also sets this
        // frame's marks.
        editingVolumeSlider = false;
        editingResolutionSlider = false;
        editingAudioQualitySlider = false;
    }

    public void SubmitPressed()
    {
        if (hidden)
                return;

        // Each slider is checked separately, so one submit ends every slider in editing mode,
        // except one whose flag was set during this same frame.
        if (_editingResolutionSlider && !startedEditingResolutionOnThisFrame)
        {
            resolutionSelector.Select();
            editingResolutionSlider = false;
        }

        if (_editingVolumeSlider && !startedEditingVolumeOnThisFrame)
        {
            volumeSelector.Select();
            editingVolumeSlider = false;
        }

        if (_editingAudioQualitySlider && !startedEditingAudioQualityOnThisFrame)
        {
            audioQualitySelector.Select();
            editingAudioQualitySlider = false;
        }
    }
}
