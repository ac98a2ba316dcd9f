/*
 * On click, tells the object named StreamingVideoplayerManager whether the clip is an audio
 * recording, then asks it to stream videoBucketUrl + "/" + videoToPlay full screen.
 */
using UnityEngine;

public class DownloadAndPlayVideo : MonoBehaviour
{
	public string videoToPlay;
    public bool isAudioRecording;

	public GameObject playbackBackground;

	private VideoStreamer videoStreamer;

	private bool prepareToPlayVideo = false;
	private bool playVideo = false;

	string videoBucketUrl = "http://video-bucket.example";

	void OnClick ()
	{
        // Sent first because the streamer chooses its loading display from this flag.
        GameObject.Find("StreamingVideoplayerManager").SendMessage("SetAsAudioRecording", isAudioRecording);
        GameObject.Find("StreamingVideoplayerManager").SendMessage ("StreamVideoFullscreenWithURI", videoBucketUrl + "/" + videoToPlay);
		Debug.Log("Playing video: " + videoBucketUrl + "/" + videoToPlay);
	}

	void Start ()
	{
			
	}

	void Update ()
	{

	}
}
