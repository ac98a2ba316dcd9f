/*
 * Shows one tab of a set at a time, marks that tab's button pressed, runs the tab's activation
 * event and reports the new index through OnTabChanged. Start opens the default tab. Switching by
 * GameObject also records the previous tab so BackToPreviousTab can return to it.
 * CurrentAnalyticsName joins the switcher's own analytics name with the current tab's name for
 * screen-view reporting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class TabSwitcher : MonoBehaviour, IObservableTabView
{
	/// <summary>
	/// Marks an index as not yet set; the CurrentTab getter replaces it with m_defaultTab on first
	/// read.
	/// </summary>
	private const int UnitializedTabIndex = -1;

	[Serializable]
	public class TabItem
	{
		public NaviButton TabButton;
		public GameObject Tab;
		public string AnalyticsName;
		public UnityEvent RunOnActivate;
	}

	[SerializeField]
	private List<TabItem> m_tabItems;
	[SerializeField]
	private int m_defaultTab;

	public UnityEvent m_runOnEnable;

	public UnityEventWithInt onTabChanged;
	public UnityEventWithInt OnTabChanged { get { return onTabChanged; } }

	// For backward compativility with unserialized prefab instances.
	[SerializeField, Obsolete("This is an obsolete field, please use TabItems")]
	private List<GameObject> m_tabs;
	[SerializeField, Obsolete("This is an obsolete field, please use TabItems")]
	private List<NaviButton> m_tabButtons;
	// <end backward compatibility>.

	private int m_currentTab = UnitializedTabIndex;
	/// <summary>
	/// Set only by the GameObject overload of SwitchToTab, to the tab that was active before that
	/// call.
	/// </summary>
	private int m_previousTab = UnitializedTabIndex;

	[Header("Analytics")]
	[SerializeField]
	private string analyticsName;

	public int CurrentTab
	{
		get
		{
			// Lazy init of current tab index in case live data at runtime.
			if (m_currentTab == UnitializedTabIndex)
			{
				m_currentTab = m_defaultTab;
			}
			return m_currentTab;
		}
	}

	public string CurrentAnalyticsName
	{
		get
		{
			// Example: a switcher name of Shop and a tab name of Gems give Shop_Gems. An empty
			// switcher name gives Gems, and an empty tab name gives Shop.
			if (string.IsNullOrEmpty(analyticsName))
			{
				return m_tabItems[CurrentTab].AnalyticsName;
			}

			if (string.IsNullOrEmpty(m_tabItems[CurrentTab].AnalyticsName))
			{
				return analyticsName;
			}

			return analyticsName + "_" + m_tabItems[CurrentTab].AnalyticsName;
		}
	}

	private void Start()
	{
		SwitchToTab(CurrentTab);
	}

	private void OnEnable()
	{
		m_runOnEnable.Invoke();
	}

	/// <summary>
	/// Turns every tab off and every button unpressed before turning the chosen one on, so one tab
	/// is active afterwards. OnTabChanged listeners run after the tab is visible and its
	/// RunOnActivate event has fired.
	/// </summary>
	public void SwitchToTab(int newTab)
	{
		m_currentTab = newTab;
		for(int i = 0; i < m_tabItems.Count; i++)
		{
			m_tabItems[i].Tab.SetActive(false);
			m_tabItems[i].TabButton.SetPressed(false);
		}

		m_tabItems[newTab].Tab.SetActive(true);
		m_tabItems[newTab].TabButton.SetPressed(true);
		m_tabItems[newTab].RunOnActivate.Invoke();
		OnTabChanged.Invoke(newTab);
	}

	public void SwitchToTab(GameObject tab)
	{
		// Recorded even when the object is not found; in that case the current tab stays
		// unchanged.
		m_previousTab = CurrentTab;
		int tabIndex = IndexOfTab(tab);
		if(tabIndex < m_tabItems.Count)
		{
			SwitchToTab(tabIndex);
		}
		else
		{
			Debug.LogWarning("Attempt to select an invalid tab object\n");
		}
	}

	/// <summary>
	///  Force switch back to previous tab.
	/// </summary>
	public void BackToPreviousTab()
	{
		if (m_previousTab == UnitializedTabIndex)
		{
			return;
		}
		SwitchToTab(m_previousTab);
	}

	private int IndexOfTab(GameObject tab)
	{
		for(int i= 0; i < m_tabItems.Count; i++ )
		{
			if(m_tabItems[i].Tab == tab)
			{
				return i;
			}
		}
		// Count is the not-found value, which the caller tests for.
		return m_tabItems.Count;
	}
}
