/*
 * Stores which scene the app should open at launch and connects it to a UI toggle. The toggle is
 * on for the songbook and off for the tuner.
 */
using UnityEngine;
using UnityEngine.UI;
using Peldevio.Remoting;

public class LaunchSceneChooser : MonoBehaviour
{
    public const int TunerSceneIndex = 1;
    public const int SongbookSceneIndex = 2;

    public static int LoadingSceneIndex
    {
        get
        {
            // Falls back to the tuner scene (1) when nothing is stored.
            return PlayerProfile.GetProperty("default_loading_scene", TunerSceneIndex);
        }
        set
        {
            PlayerProfile.SetProperty("default_loading_scene", value);
        }
    }

    void Start()
    {
        // Only a stored 2 turns the toggle on; any other stored value shows it off.
        bool launchSongbook = LoadingSceneIndex == SongbookSceneIndex;
        GetComponent<Toggle>().isOn = launchSongbook;
    }

    public void SettingChanged(bool launchSongbook)
    {
        // Logs the choice before it is saved; the saved value is always 1 or 2.
        RemotingManager.Analytics.Track(
            "select_launch_mode",
            "launch_mode", (launchSongbook ? "songbook" : "tuner")
        );

        LoadingSceneIndex = launchSongbook ? SongbookSceneIndex : TunerSceneIndex;
    }
}
