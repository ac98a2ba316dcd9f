/*
 * A button that can be shown as pressed (a selected tab or an open overlay) and whose
 * interactability can be switched for navigation and touch alike.
 */
using UnityEngine.UI;

public class NaviButton : Button
{
    public bool naviInteractable
    {
        get { return interactable; }
        set { interactable = value; }
    }

    public void SetPressed(bool pressed)
    {
        Image background = GetComponent<Image>();
        if (background != null)
        {
            background.color = pressed ? colors.pressedColor : colors.normalColor;
        }
    }
}
