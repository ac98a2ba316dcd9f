/*
 * Swaps an Image between the normal and selected sprites to follow the Toggle on the same
 * GameObject, once at Start and then on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleHighlight : MonoBehaviour
{
    public Image image;
    public Sprite normal;
    public Sprite selected;
    public Sprite disabled;

    private Toggle toggle;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        UpdateImageWithState(toggle.isOn);
        toggle.onValueChanged.AddListener(UpdateImageWithState);

    }

    private void UpdateImageWithState(bool isOn)
    {
        image.sprite = isOn ? selected : normal;
    }
}
