/*
 * Opens lesson and song videos in an in-app browser and plays local videos full screen, tracking
 * whether a browser video is open. Start builds the song video URLs from a CSV asset and sets the
 * static Instance, so Instance is null until this component has started. Closing the browser calls
 * MelnovelVideoClosed, which runs the stored one-shot callback and raises onClosedVideo.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;
using System;

public class MelnovelVideoPlayer : MonoBehaviour {

	[Serializable]
	public struct MelnovelYoutubeVideo {
		public string id;
		public string url;
	}

	[Serializable]
	public struct MelnovelLocalVideo {
		public string id;
		public string path;
	}

	public List<MelnovelYoutubeVideo> melnovelVideos;
	public List<MelnovelLocalVideo> melnovelLocalVideos;
	public List<MelnovelYoutubeVideo> melnovelSongVideos;
	public InAppBrowser inAppBrowser;
	public TextAsset melnovelSongVideoIds;

	void Start () {
		ReadSongVideos ();
		_instance = gameObject.GetComponent<MelnovelVideoPlayer>();
	}

	static MelnovelVideoPlayer _instance;

	public static MelnovelVideoPlayer Instance
	{
		get
		{
			return _instance;
		}
	}

	void ReadSongVideos () {
		if (this.melnovelSongVideoIds == null) {
			return;
		}

	    // Each row needs at least two columns: the id, then the video key inserted into the embed
	    // URL.
	    var lines = LocalData.ReadCSVToStringLists (melnovelSongVideoIds.text);

	    for (int i = 0; i < lines.Count; i++) {
			var entry = new MelnovelYoutubeVideo ();
			entry.id = lines[i][0];
			entry.url = "http://www.youtube.com/embed/" + lines[i][1] + "?fs=0&rel=0";
			this.melnovelSongVideos.Add (entry);
		}
	}

	public bool MelnovelVideoHasEntry(string videoId) {
		// Find on a list of structs returns a default entry with a null url when nothing matches,
		// which yields false.
		var entry = this.melnovelVideos.Find(p => p.id == videoId);

		return entry.url != null && entry.url.Trim() != String.Empty;
	}

	public void OpenMelnovelVideo(string videoId)
	{
		// The loop has no break, so if several entries share the id, each is opened in turn and
		// the last one's settings remain.
		for(int i = 0; i < melnovelVideos.Count; i++) {
			if(melnovelVideos[i].id == videoId) {
				lastOpenedId = melnovelVideos[i].id;
				inAppBrowser.OpenUrl(melnovelVideos[i].url, string.Empty);
				videoOpen = true;
				inAppBrowser.OnClose = MelnovelVideoClosed;
				this.openTime = Time.time;
			}
		}

		//To open an ad with an URL instead of a song
		if(videoId == "url") {
			lastOpenedId = videoId;
			inAppBrowser.OpenUrl(melnovelVideos[0].url, string.Empty);
			videoOpen = true;
			inAppBrowser.OnClose = MelnovelVideoClosed;
		}
	}
		
	public delegate void OnVideoPlayComplete();
	public delegate void OnVideoPlayCompleteWithDuration(float watched);

	public void OpenMelnovelSongVideo(string songId, OnVideoPlayComplete onComplete = null)
	{
		for(int i = 0; i < melnovelSongVideos.Count; i++) {
			if(melnovelSongVideos[i].id == songId) {
				lastOpenedId = melnovelSongVideos[i].id;
				inAppBrowser.OpenUrl(melnovelSongVideos[i].url, string.Empty);
				videoOpen = true;
				inAppBrowser.OnClose = MelnovelVideoClosed;
				// This replaces any earlier pending callback; the callback fires once on close and
				// is then cleared.
				this.onComplete = onComplete;
				this.openTime = Time.time;
				this.onOpenedVideo.Invoke();
			}
		}
	}

	public void MelnovelVideoClosed()
	{
		videoOpen = false;
		if (this.onComplete != null) {
			this.onComplete();
			this.onComplete = null;
		}
		this.onClosedVideo.Invoke();
	}

	public void OpenLocalMelnovelVideo(string videoId, OnVideoPlayCompleteWithDuration onVideoPlayComplete = null)
	{
		for (int i = 0; i < melnovelLocalVideos.Count; i++) {
			if (melnovelLocalVideos [i].id == videoId) {
				StartCoroutine (PlayVideo (melnovelLocalVideos[i].path, onVideoPlayComplete));
			}
		}
	}

	/// <summary>
	/// Linear scan that stops at the first matching id.
	/// </summary>
	public bool SongHasVideo (string songId) {
		var hasVideo = false;
		for (int i = 0; i < melnovelSongVideos.Count; i++) {
			if (melnovelSongVideos [i].id == songId) {
				hasVideo = true;
				break;
			}
		}
		return hasVideo;
	}

	IEnumerator PlayVideo(string path, OnVideoPlayCompleteWithDuration onComplete) 
	{
		// The duration passed to the callback is the unscaled time from starting playback until
		// two frames have ended.
		Handheld.PlayFullScreenMovie (path, Color.black, FullScreenMovieControlMode.Minimal);
		var time = Time.unscaledTime;
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		if (onComplete != null) {
			onComplete(Time.unscaledTime - time);
		}
	}

	public UnityEvent onOpenedVideo;
	public UnityEvent onClosedVideo;

	private string lastOpenedId;
	private bool videoOpen;

	OnVideoPlayComplete onComplete;
	float openTime;
}
