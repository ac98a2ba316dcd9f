/*
 * Opens url in an InAppBrowser, found by name when none is assigned, either as a page or as video.
 * Whenever the URL mentions youtube, it logs an analytics event with the video ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenWebpageOnClick : MonoBehaviour {

	public InAppBrowser inAppBrowser;
		
	public string url = "https://www.google.fi/?q=1";

	private void EnsureInAppBrowser()
	{
		if (inAppBrowser == null)
		{
			inAppBrowser = GameObject.Find("InAppBrowser").GetComponent<InAppBrowser>();
		}
	}

	public void OpenGivenYoutubeVideoURL()
	{
		EnsureInAppBrowser();

		// url is followed by &autoplay=1, so it must already carry a query string for these
		// parameters to parse.
		string html = "<html><body>" +
			"<iframe id=\"ytplayer\" type=\"text/html\" width=\"640\" height=\"390\"\n" +
			"  src=\"" + url + "&autoplay=1&origin=http://www.mellevel.example\"\n" +
			" frameborder=\"0\" />" +
			"</body></html>";

		inAppBrowser.OpenHTMLString(html, "https://www.youtube.com");

		if (url.Contains("youtube"))
			ReportYoutubePlay(url);
	}

	public void OpenGivenURL()
	{
		string type = "webpage";

		// An address beginning with w gets a scheme, and its watch?v= form is rewritten to embed/.
		// This changes url itself, so a repeat call no longer matches.
		if ((url [0] == 'w') && (url.Contains ("youtube")))
		{
			type = "video";

			url = "http://" + url;
			url = url.Replace ("watch?v=", "embed/");

		}

		EnsureInAppBrowser();
		inAppBrowser.OpenUrl(url, type);

		if (url.Contains("youtube"))
			ReportYoutubePlay(url);
	}


	private void ReportYoutubePlay (string url)
	{
		string[] pieces = url.Split(new char[] { '/', '&', '?' }, System.StringSplitOptions.RemoveEmptyEntries);
		string ID = string.Empty;

		bool found = false;
		foreach (string piece in pieces)
		{
			// The ID is the piece right after embed; with no embed piece it stays empty.
			if (piece == "embed")
			{
				found = true;
			}
			else if (found)
			{
				ID = piece;
				break;
			}
		}

		string from = string.Empty;

		Debug.Log ("Reporting youtube play " + ID + " from " + from);
		MellevelAnalytics.Instance().FlurryLogEvent ("WatchedTutorVideo", new Dictionary<string, string> () { {"video id",ID}, {"from", from}});
	}


}
