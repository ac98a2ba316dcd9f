/*
 * Names of analytics events tracked through RemotingManager.Analytics.
 */
public static class AnalyticsEvents
{
    public const string SONG_PLAY = "song_play";
    public const string POPUP_BUTTON_SELECT = "popup_button_select";
    public const string POPUP_EVENT_COMPLETE = "popup_event_complete";
    public const string POPUP_EVENT_CANCEL = "popup_event_cancel";
    public const string SELECT_TUNING_MODE = "select_tuning_mode";
    public const string EVENT_TUNER_STARTED = "tuner_started";
    public const string INTRO_VIDEO_BEGIN = "intro_video_begin";
    public const string INTRO_VIDEO_END = "intro_video_end";
    public const string INTRO_VIDEO_PASS = "intro_video_pass";
    public const string LAUNCH_SONGBOOK_FROM_HOME = "launch_songbook";
}
