/*
 * Displays one row of a scrolling list and keeps its look in step with selection, editing and
 * interactable states and with the current skin. Several text pairs and object groups exist for
 * basic, pro, new and colour-chords layouts; the layout setters repoint title and description at
 * one pair so later styling touches only the visible texts. SetStyle is the one place that colours
 * texts, swaps the detail icon and toggles outlines and swiping, and selection changes, the
 * IsInteractable setter and skin changes all go through it. The action and delete buttons report
 * the element's index through two callbacks.
 */
using DG.Tweening;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class ListElement : DynamicScrollListElement, IPointerEnterHandler
{
    /// <summary>
    /// Last style applied by SetStyle; OnSkinWasChanged reapplies it, and while it is Dimmed
    /// selection changes leave the colours alone.
    /// </summary>
    private ElementStyle currentStyle;
    /// <summary>
    /// Fallback colours, used when the matching SkinnedColor field is NotSet.
    /// </summary>
    private Color _normalColor = Color.white;
    private Color _selectedColor = Color.white;
    private Color _disabledColor = Color.grey;
    private Color _detailColor = Color.white;
    private Color _descriptionColor = Color.white;
    private bool isInteractable = true;
    private Image _detailImage;
    private bool isEditing = false;
    private bool isNewSongElement;
    private bool isColorChordsSongElement;
    /// <summary>
    /// Created on the first selected styling and reused afterwards; Normal styling only switches
    /// them off.
    /// </summary>
    private Outline outlineEffect;
    private Outline outlineEffect2;

    public Text title;
    public SkinManager.SkinnedColor baseColor;
    public SkinManager.SkinnedColor highlightColor;
    public SkinManager.SkinnedColor descriptionColor;
    public SkinManager.SkinnedColor detailIconColor;
    public SkinManager.SkinnedColor disabledIconColor;
    public Text description;

    public Text basicTitle;
    public Text basicDescription;

    public Text proTitle;
    public Text proDescription;

    public Text newTitle;
    public Text newDescription;

	public Text colorChordsTitle;
	public Text colorChordsDescription;

    public string interactableIconName;
    public string nonInteractableIconName;
    public Sprite interactableIcon;
    public Sprite nonInteractableIcon;

    public GameObject basicSongElements;
    public GameObject proSongElements;
    public GameObject newSongElements;
	public GameObject colorChordsSongElements;

    public Button actionButton;
    public Button deleteButton;
    public GameObject detail;
    public GameObject getDLCText;
    public GameObject highlight;

    public Image background;
    public AssessmentStars assessmentStars;

    private bool _isDLC;

    public bool hasOutlineInSelected;

    public bool isProSongElement
    {
        set
        {
            // Points title and description at the pro or basic pair and shows the matching group;
            // a false value or missing pro texts fall through to basic, and if the basic texts are
            // missing too nothing changes.
            if (value && proTitle != null && proDescription != null)
            {
                title = proTitle;
                description = proDescription;
                proSongElements.SetActive(true);
                basicSongElements.SetActive(false);
            }
            else if (basicTitle != null && basicDescription != null)
            {
                title = basicTitle;
                description = basicDescription;
                proSongElements.SetActive(false);
                basicSongElements.SetActive(true);
            }
        }
    }

    // new song element UI currently only applies to albums.
    // please, only call this when also calling isProSongElement = true 
    public bool IsNewSongElement
    {
        get { return isNewSongElement; }
        set
        {
            // Turning it off reshows the colour-chords group instead of the basic one when the
            // colour-chords flag is set.
            if (value && newTitle != null && newDescription != null)
            {
                title = newTitle;
                description = newDescription;
                isNewSongElement = true;
                newSongElements.SetActive(true);
     			colorChordsSongElements.SetActive(false);
				basicSongElements.SetActive(false);           }
            else if (basicTitle != null && basicDescription != null)
            {
                title = basicTitle;
                description = basicDescription;
                isNewSongElement = false;
                newSongElements.SetActive(false);
				if(isColorChordsSongElement){
					colorChordsSongElements.SetActive (true);
				} else{
					basicSongElements.SetActive(true);
				}
            }
        }
    }

	public bool IsColorChordsSongElement
	{
		get { return isColorChordsSongElement; }
		set
		{
			// While IsNewSongElement is true, setting true takes the basic branch instead,
			// switching title and description to the basic pair.
			if (value && colorChordsTitle != null && colorChordsDescription != null && !IsNewSongElement)
			{
				title = colorChordsTitle;
				description = colorChordsDescription;
				isColorChordsSongElement = true;
				colorChordsSongElements.SetActive(true);
				basicSongElements.SetActive(false);           }
			else if (basicTitle != null && basicDescription != null)
			{
				title = basicTitle;
				description = basicDescription;
				isColorChordsSongElement = false;
                colorChordsSongElements.SetActive(false);
                basicSongElements.SetActive(true);
			}
		}
	}

    public bool IsAddable { get; set; }

    public bool IsEditing
    {
        get { return isEditing; }
        set
        {
            // Editing hides the detail icon and DLC text and shows the delete button;
            // ListCollection copies its isEditing flag here on every fill.
            isEditing = value;
            if (detail != null)
            {
                detail.SetActive(!isEditing);
            }
            if (getDLCText != null)
            {
                getDLCText.SetActive(!isEditing);
            }
            if (deleteButton != null)
            {
                deleteButton.gameObject.SetActive(isEditing);
            }
        }
    }

    public bool IsInteractable
    {
        get
        {
            return isInteractable;
        }
        set
        {
            isInteractable = value;

            // Selected style needs both interactable and selected; a non-interactable element
            // always gets Disabled.
            if (IsInteractable && IsSelected)
            {
                SetStyle(ElementStyle.Selected);
            }
            else if (IsInteractable)
            {
                SetStyle(ElementStyle.Normal);
            }
            else
            {
                SetStyle(ElementStyle.Disabled);
            }
        }
    }

    public bool IsDLC
    {
        get
        {
            return _isDLC;
        }
        set
        {

        }
    }

    public enum ElementStyle
    {
        Normal,
        Selected,
        Disabled,
        Dimmed
    }

    public Action<int> OnSelectItemWithIndex;
    public Action<int> OnDeleteItemWithIndex;

    void Awake()
    {
        if (title != null)
        {
            title.color = _normalColor;
        }
        _isDLC = false;
        IsAddable = true;
        // Skin colours replace the defaults only for fields that are set.
        if (baseColor != SkinManager.SkinnedColor.NotSet)
            _normalColor = SkinManager.Instance.GetColor(baseColor);
        if (highlightColor != SkinManager.SkinnedColor.NotSet)
            _selectedColor = SkinManager.Instance.GetColor(highlightColor);
        if (detailIconColor != SkinManager.SkinnedColor.NotSet)
            _detailColor = SkinManager.Instance.GetColor(detailIconColor);
        if (descriptionColor != SkinManager.SkinnedColor.NotSet)
            _descriptionColor = SkinManager.Instance.GetColor(descriptionColor);
        if (disabledIconColor != SkinManager.SkinnedColor.NotSet)
            _disabledColor = SkinManager.Instance.GetColor(disabledIconColor);
        if (detail != null)
        {
            _detailImage = detail.GetComponent<Image>();
        }
        // Subscribing and applying at once keeps the colours in step with the current skin from
        // the start.
        SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        OnSkinWasChanged();
    }

    void OnDestroy()
    {
        // Unsubscribes only while SkinManager.Instance still exists.
        if (SkinManager.Instance != null)
            SkinManager.Instance.onSkinWasChanged -= OnSkinWasChanged;
    }

    void OnSkinWasChanged()
    {
        // Only the normal and highlight colours are reread on a skin change; detail, description
        // and disabled colours keep their Awake values.
        if (baseColor != SkinManager.SkinnedColor.NotSet)
            _normalColor = SkinManager.Instance.GetColor(baseColor);
        if (highlightColor != SkinManager.SkinnedColor.NotSet)
            _selectedColor = SkinManager.Instance.GetColor(highlightColor);
        SetStyle(currentStyle);
    }

    void Start()
    {
        if (actionButton != null)
        {
            // The action button selects this element first and then reports the inherited position
            // index, which ListCollection forwards to OnElementSelectedWithIndex.
            actionButton.onClick.AddListener(() =>
            {
                Select();

                if(OnSelectItemWithIndex != null)
                    OnSelectItemWithIndex(position);
            });
        }
        if (deleteButton != null)
        {
            // The delete button only reports the index; removing the item is left to whoever
            // handles the callback.
            deleteButton.onClick.AddListener(() =>
            {
                if (OnDeleteItemWithIndex != null)
                    OnDeleteItemWithIndex(position);
            });
        }
    }

    public void SetStyle(ElementStyle style)
    {
        currentStyle = style;

        // Swiping stays enabled only in Normal and Selected styles.
        SwipeComponent swipeComponent = GetComponent<SwipeComponent>();
        if (swipeComponent != null)
        {
            swipeComponent.enabled = !(style == ElementStyle.Disabled || style == ElementStyle.Dimmed);
        }

        switch (style)
        {
            case ElementStyle.Normal:
                if (title != null)
                {
                    title.color = _normalColor;
                }

                if (description != null)
                {
                    description.color = _descriptionColor;
                }
                
                // The detail icon changes only when the detail object, its Image and both icon
                // sprites are set; the sprite itself is looked up from the skin by name, so the
                // two icon fields serve only as a switch.
                if (detail != null && _detailImage != null && interactableIcon != null && nonInteractableIcon != null)
                {
                    _detailImage.sprite = SkinManager.Instance.GetSpriteForElement(interactableIconName);
                    _detailImage.color = _detailColor;
                }

                // Outlines are switched off only when the skin uses them and they have already
                // been created.
                if(SkinManager.Instance.currentSkin.usesSelectionIconOutline && outlineEffect != null)
                {
                    this.outlineEffect.enabled = false;
                    this.outlineEffect2.enabled = false;
                }
                
                break;
            case ElementStyle.Selected:
                if (title != null)
                {
                    title.color = _selectedColor;
                }

                if (description != null)
                {
                    description.color = _descriptionColor;
                }
                
                if (detail != null && _detailImage != null && interactableIcon != null && nonInteractableIcon != null)
                {
                    _detailImage.sprite = SkinManager.Instance.GetSpriteForElement(interactableIconName);
                    _detailImage.color = _detailColor;
                }
                if (SkinManager.Instance.currentSkin.usesSelectionIconOutline && this.hasOutlineInSelected)
                {
                    //The line below shouldn't be like this, but it will make all the list on the skin to have a outline effect on their elements
                    if (this.outlineEffect == null)
                    {
                        this.outlineEffect = this.title.gameObject.AddComponent<Outline>();
                        this.outlineEffect.effectColor = Color.white;
                        this.outlineEffect2 = this.title.gameObject.AddComponent<Outline>();
                        this.outlineEffect2.effectColor = Color.white;
                    }
                    this.outlineEffect.enabled = true;
                    this.outlineEffect2.enabled = true;
                }
                
                break;

            case ElementStyle.Dimmed:
                // Dimmed greys the texts but keeps the interactable icon, while Disabled also
                // swaps to the non-interactable icon; neither touches the outlines.
                if (title != null)
                {
                    title.color = _disabledColor;
                }

                if (description != null)
                {
                    description.color = _disabledColor;
                }

                if (detail != null && _detailImage != null && interactableIcon != null && nonInteractableIcon != null)
                {
                    _detailImage.sprite = SkinManager.Instance.GetSpriteForElement(interactableIconName);
                    _detailImage.color = _detailColor;
                }
                break;
            case ElementStyle.Disabled:
                if (title != null)
                {
                    title.color = _disabledColor;
                }

                if (description != null)
                {
                    description.color = _disabledColor;
                }

                if (detail != null && _detailImage != null && interactableIcon != null && nonInteractableIcon != null)
                {
                    _detailImage.sprite = SkinManager.Instance.GetSpriteForElement(nonInteractableIconName);
                    _detailImage.color = _detailColor;
                }
                break;
        }
    }

    public void SetStars(int stars)
    {
        if (assessmentStars != null)
        {
            assessmentStars.SetStars(stars);
        }
    }

    public override float GetHeight()
    {
        // GridList sums these heights to size and scroll its content.
        return rectTransform.rect.height;
    }

    public override float GetWidth()
    {
        return rectTransform.rect.width;
    }

    protected override void OnSelectionStateChanged(bool selected)
    {
        if (highlight != null)
        {
            highlight.gameObject.SetActive(selected);
        }
        // The highlight always follows selection, but the text style changes only when
        // interactable and not Dimmed, so Disabled and Dimmed looks persist.
        if (title != null && isInteractable && currentStyle != ElementStyle.Dimmed)
        {
            SetStyle(selected ? ElementStyle.Selected : ElementStyle.Normal);
        }
    }

    public void OnPointerEnter(PointerEventData pData)
    {
        // Hovering selects this element in the EventSystem only while a cursor is shown, which
        // GridList's Update then records as the element to restore.
        if (Cursor.visible)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}

/// <summary>
/// A serializable UnityEvent carrying a GameObject, so handlers can be assigned in the Inspector.
/// </summary>
[Serializable]
public class OnSelectedGameObjectChanged : UnityEvent<GameObject>
{
}
