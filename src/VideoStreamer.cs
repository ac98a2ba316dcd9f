/*
 * Starts full-screen streaming through an Android Java player object. While it plays, a black
 * background shows with either an audio-recording label or a prebuffering sprite. Callers set the
 * audio flag with SetAsAudioRecording before calling StreamVideoFullscreenWithURI.
 * VideoClosedCallback hides the background and logs how long playback lasted.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoStreamer : MonoBehaviour
{
    private bool isAudioRecording;
    /// <summary>
    /// Holds the start time until VideoClosedCallback replaces it with the elapsed time.
    /// </summary>
    float analyticsStreamVideoTime;

    public GameObject blackBackground;

    public GameObject prebufferingSprite;
    public Text labelLoading;

    public static AndroidJavaObject activity;

    public void SetAsAudioRecording(bool state)
    {
        isAudioRecording = state;
    }

    static AndroidJavaObject recWrapper = null;

    static void StreamVideoFullscreenWithURIImpl(string uri)
    {
        Debug.Log("Stream video with uri: " + uri);
        // A new Java player is created on every call and kept in the static recWrapper.
        recWrapper = new AndroidJavaObject("net.mellevel.streamingvideoplayer.StreamingVideoPlayer");
        AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        activity = player.GetStatic<AndroidJavaObject>("currentActivity");
        // Posted with runOnUiThread because Android views must be touched on the UI thread.
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            recWrapper.Call("SreamVideoFullscreenWithURL", uri);
        }));
    }

    public void StreamVideoFullscreenWithURI(string uri)
    {
#pragma warning disable 219 // The variable is assigned but its value is never used
        analyticsStreamVideoTime = Time.timeSinceLevelLoad;
        MellevelAnalytics.Instance().FlurryLogEvent("COMMUNITY_VIDEO_PLAY_INITIATED");
#pragma warning restore 219
        StreamVideoFullscreenWithURIImpl (uri);

		blackBackground.SetActive (true);
        if(isAudioRecording)
        {
            labelLoading.gameObject.SetActive(true);
            labelLoading.text = "Playing audio\nrecording";
            prebufferingSprite.SetActive(false);
        }
        else
        {
            labelLoading.gameObject.SetActive(false);
            labelLoading.text = "Loading...";
            prebufferingSprite.SetActive(true);
        }
	}

	public void TestVideoStreaming()
	{
		Debug.Log ("Testing video streaming");
		StreamVideoFullscreenWithURI ("http://www.media-site.example/randd/ChordShakerVideo1_480p.mp4");

	}

	public void VideoClosedCallback (string message)
	{
        // Example: started at 12.0 seconds and closed at 42.5 gives 30.5 seconds of play time.
        analyticsStreamVideoTime = Time.timeSinceLevelLoad - analyticsStreamVideoTime;
        MellevelAnalytics.Instance().FlurryLogEvent("COMMUNITY_VIDEO_PLAY_FINISHED",
                                                   new string[] { "Total play time: " + analyticsStreamVideoTime });

        Debug.Log ("Video closed callback called");
		blackBackground.SetActive (false);
	}

}
