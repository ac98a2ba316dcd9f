/*
 * Shows one tab object at a time. On enable, it sets each tab button's pressed state to match
 * whether its tab is active, skipping tabs that have no button.
 */
using UnityEngine;

public class TabWindow : MonoBehaviour {

    public GameObject[] tabs;
    public NaviButton[] tabButtons;

    void OnEnable()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            // Skip incorrectly set buttons
            if (tabButtons.Length > i)
            {
                if (tabs[i].activeInHierarchy)
                {
                    tabButtons[i].SetPressed(true);
                }
                else
                {
                    tabButtons[i].SetPressed(false);
                }
            }
        }
    }

    public void SwitchToTab(int tab)
    {
        // An index past the end leaves every tab as it is. For example, with 3 tabs,
        // SwitchToTab(1) turns off tabs 0 and 2 and turns on tab 1, while a negative index turns
        // all of them off.
        if(tab >= tabs.Length)
        {
            return;
        }
        for (int i = 0; i < tabs.Length; i++)
        {
            if (i == tab)
            {
                tabs[i].SetActive(true);
            }
            else
            {
                tabs[i].SetActive(false);
            }
        }
    }
}
