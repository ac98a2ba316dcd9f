/*
 * Tab switcher that activates one tab's view at a time and marks its button as pressed. A switch
 * first deactivates every tab view and unpresses every button. It then activates the chosen tab
 * and fires its will-appear event, without using view transitions. At start the tab bar is
 * activated and the default tab is selected.
 */
using UnityEngine;

namespace Peldevio
{
	public class TabNavigationController : BasicBehaviour
	{
		public int defaultTabIndex;
		/// <summary>
		/// Changes only on a valid SwitchToTab call; an out-of-range index leaves it unchanged.
		/// </summary>
		[HideInInspector] public int currentTabIndex;

		[SerializeField] protected TabBar tabBar;

		protected void Start ()
		{
			tabBar.gameObject.SetActive (true);
			SwitchToTab (defaultTabIndex);
		}

		public virtual void SwitchToTab (int tabIndex)
		{
			if (tabIndex < 0 || tabIndex >= tabBar.tabItems.Count)
			{
				Debug.LogWarning ("The selected tab index is out of range.");
				return;
			}

			currentTabIndex = tabIndex;

			foreach (var tab in tabBar.tabItems)
			{
				tab.itemView.SetActive (false);
				tab.tabButton.SetPressed (false);
			}

			tabBar.tabItems [tabIndex].itemView.SetActive (true);
			tabBar.tabItems [tabIndex].tabButton.SetPressed (true);
			tabBar.tabItems [tabIndex].itemViewWillAppear.Invoke ();
		}

		public virtual void SwitchToTab (GameObject tab)
		{
			// A tab object not in the list gives -1, which is below itemsCount and so is passed
			// on; the index overload then rejects it with its range warning.
			int tabIndex = GetTheCurrentTabIndex (tab);
			if (tabIndex < tabBar.itemsCount)
				SwitchToTab (tabIndex);
			else
				Debug.LogWarning ("Attempt to select an invalid tab object\n");
		}

		public virtual int GetTheCurrentTabIndex (GameObject tab)
		{
			for (int i = 0; i < tabBar.tabItems.Count; i++)
			{
				if (tabBar.tabItems [i].itemView == tab)
					return i;
			}
			return -1;
		}
	}
}
