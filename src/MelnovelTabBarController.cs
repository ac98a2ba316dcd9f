/*
 * Tab navigation that raises onTabChanged with the new index after each switch and exposes an
 * analytics name for the current screen.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public sealed class MelnovelTabBarController : Peldevio.TabNavigationController, IObservableTabView {

	[HeaderAttribute("Analytics")]
	[SerializeField]
	string analyticsName;

	[HideInInspector]
	public string AnalyticsName;

	public UnityEventWithInt onTabChanged;
	public UnityEventWithInt OnTabChanged
	{
		get {
			return onTabChanged;
		}
	}

	public int CurrentTab
	{
		get {
			return currentTabIndex;
		}
	}

	/// <summary>
	/// Joins both names with an underscore when both are set, so "songs" and "list" give
	/// "songs_list"; otherwise it returns whichever one is set.
	/// </summary>
	public string CurrentAnalyticsName {
		get {
			if (String.IsNullOrEmpty(this.analyticsName)) {
				return this.AnalyticsName;
			} else if (String.IsNullOrEmpty(this.AnalyticsName)) {
				return this.analyticsName;
			} else {
				return this.analyticsName + "_" + this.AnalyticsName;
			}
		}
	}
			
	override public void SwitchToTab(int tabIndex)
	{
		base.SwitchToTab(tabIndex);
		this.OnTabChanged.Invoke(tabIndex);
	}
}
