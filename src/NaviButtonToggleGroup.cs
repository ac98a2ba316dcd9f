/*
 * Keeps exactly one of its registered NaviButtons shown as pressed.
 */
using System.Collections.Generic;
using UnityEngine;

public class NaviButtonToggleGroup : MonoBehaviour
{
    private readonly List<NaviButton> buttons = new List<NaviButton>();

    public void RegisterNaviButton(NaviButton button)
    {
        if (!buttons.Contains(button))
        {
            buttons.Add(button);
        }
    }

    public void NotifyNaviButtonOn(NaviButton button)
    {
        foreach (NaviButton other in buttons)
        {
            other.SetPressed(other == button);
        }
    }
}
