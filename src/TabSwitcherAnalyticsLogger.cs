/*
 * Reports the active tab of an IObservableTabView to Peldevio.CurrentViewTracker as the current screen
 * view. It reports once on every Enter when logOnEnable is set, and again on every tab change
 * after Start subscribes.
 */
using UnityEngine;

/// <summary>
/// Notifies CurrentViewTracker when a tab change has occured.
/// Uses IObservableTabView and the OnTabChanged UnityEvent to receive
/// notifications.
/// </summary>
public class TabSwitcherAnalyticsLogger : StateBehaviour
{
	[Tooltip("Needs to implement IObservableTabView")]
	[SerializeField]
	private Component observableTabView;

	private IObservableTabView _switcher;
	/// <summary>
	/// Resolved on first use: the assigned component itself if it implements the interface,
	/// otherwise one found on its GameObject.
	/// </summary>
	private IObservableTabView switcher
	{
		// poorman's lazy init.
		get { return _switcher ?? (_switcher = (observableTabView as IObservableTabView) 
			?? observableTabView.GetComponent<IObservableTabView>()); }
	}


	[SerializeField]
	private bool logOnEnable = true;

	void Start()
	{
		switcher.OnTabChanged.AddListener(LogTab);
	}

	public override void Enter()
	{
		if (logOnEnable)
		{
			LogTab(switcher.CurrentTab);
		}
	}

	/// <summary>
	/// The index argument is unused; the name comes from the switcher's CurrentAnalyticsName and
	/// the type from its runtime class.
	/// </summary>
	void LogTab(int i)
	{
		Peldevio.CurrentViewTracker.SetCurrent(switcher.CurrentAnalyticsName, switcher.GetType().ToString(), false);
	}

}
