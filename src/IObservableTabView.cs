/*
 * A view with tabs that reports tab changes and names its current tab for analytics.
 */
using UnityEngine.Events;

public interface IObservableTabView
{
    UnityEventWithInt OnTabChanged { get; }

    int CurrentTab { get; }

    string CurrentAnalyticsName { get; }
}
