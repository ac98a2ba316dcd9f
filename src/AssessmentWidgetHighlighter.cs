/*
 * Raises onHighlightWidget when a song stops, but only for the first displayCount stops, counted
 * in a player-profile property that persists across sessions.
 */
using UnityEngine;
using UnityEngine.Events;

public class AssessmentWidgetHighlighter : PlaybackBehaviour
{

    private const string DisplayCountPlayerPrefsKey = "AssessmentWidgetHighlighterDisplayCount";

    [SerializeField]
    private int displayCount = 1;

    [SerializeField]
    private bool resetInDevelopment = false;
    public UnityEvent onHighlightWidget;

    protected override void OnSongStop()
    {
        base.OnSongStop();
        if (PlayerProfile.GetProperty(DisplayCountPlayerPrefsKey, 0) < displayCount)
        {
            // The count is raised before invoking, so with displayCount 1 the second stop finds 1
            // and does nothing.
            PlayerProfile.SetProperty(DisplayCountPlayerPrefsKey, PlayerProfile.GetProperty(DisplayCountPlayerPrefsKey, 0) + 1);
            onHighlightWidget.Invoke();
        }
    }
}
