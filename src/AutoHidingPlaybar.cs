/*
 * The player's bottom bar: it hides itself a few seconds after the last touch and comes back on
 * the next one, unless auto-hiding is disabled.
 */
using UnityEngine;

public class AutoHidingPlaybar : MonoBehaviour
{
    public HideableUIWidget widget;
    public float hideDelay = 4f;
    public bool disableAutoHide;

    private void OnEnable()
    {
        Invoke("HideBar", hideDelay);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            widget.Show();
            CancelInvoke("HideBar");
            Invoke("HideBar", hideDelay);
        }
    }

    private void HideBar()
    {
        if (!disableAutoHide)
        {
            widget.Hide();
        }
    }
}
