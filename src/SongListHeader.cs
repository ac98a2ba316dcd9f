/*
 * Header row of a dynamic scroll list that labels a group of songs and reports its size from its
 * RectTransform. It swaps its sprites for the collapsed or open state and for the My Songbook
 * variant, which shows an edit or done button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SongListHeader : DynamicScrollListElement
{
    public Text text;
    public Image collapseImage;
    public Image backgroundImage;
    public Sprite collapsedSprite;
    public Sprite openedSprite;

    public Sprite headerMySongbook;
    public Sprite headerNormal;

    public Sprite editSpriteNormal;
    public Sprite editSpriteHighlight;
    public Sprite doneSpriteNormal;
    public Sprite doneSpriteHighlight;

    public GameObject editButton;
    public Image editButtonImage;
    public Image editButtonImageHighlight;

    private SongListCollection songListCollection;

    /// <summary>
    /// Width and height are read from the RectTransform, so the list lays headers out at their
    /// prefab size.
    /// </summary>
    public override float GetHeight()
    {
        return GetComponent<RectTransform>().rect.height;
    }
    public override float GetWidth()
    {
        return GetComponent<RectTransform>().rect.width;
    }

    /// <summary>
    /// Stores the collection this header belongs to and picks sprites from the flags. editing
    /// matters only when mySongBook is true, where it selects the done sprites instead of the edit
    /// ones.
    /// </summary>
    public void SetElement(string headerText, SongListCollection collection, bool collapsed, bool mySongBook, bool editing)
    {
        text.text = headerText;
        songListCollection = collection;
        if (collapsed)
        {
            collapseImage.sprite = collapsedSprite;
        }
        else 
        {
            collapseImage.sprite = openedSprite;
        }

        if (mySongBook)
        {
            backgroundImage.sprite = headerMySongbook;
            if (editing)
            {
                editButtonImage.sprite = doneSpriteNormal;
                editButtonImageHighlight.sprite = doneSpriteHighlight;
            }
            else
            {
                editButtonImage.sprite = editSpriteNormal;
                editButtonImageHighlight.sprite = editSpriteHighlight;
            }
            editButton.SetActive(true);
            // Listeners are cleared before one is added, so reusing the header for another element
            // does not stack click handlers.
            editButton.GetComponent<NaviButton>().onClick.RemoveAllListeners();
            editButton.GetComponent<NaviButton>().onClick.AddListener(() =>
            {
            });
        }
        else
        {
            // Headers that are not for the songbook hide the edit button entirely.
            backgroundImage.sprite = headerNormal;
            editButton.SetActive(false);
        }
    }

    public void ToggleCollapse()
    {
    }
}
