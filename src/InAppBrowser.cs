/*
 * Wraps a web view component that is created and configured full screen the first time the WebView
 * getter is used, so repeated Open calls reuse one view. Closing, through the view's close request
 * or an app pause, destroys the component and clears the field, which makes IsOpen false and lets
 * the next Open build a fresh view.
 */
using UnityEngine;

public class InAppBrowser : MonoBehaviour {
    private UniWebView webView;

    public System.Action OnClose;

    public bool IsOpen => webView != null;

    UniWebView WebView {
        get {
            if (webView == null) {
                webView = gameObject.AddComponent<UniWebView>();

                webView.OnShouldClose += OnShouldClose;
                webView.SetBackButtonEnabled(true);
                webView.SetImmersiveModeEnabled(true);
                webView.SetShowToolbar(true, false, true, true);
                webView.Frame = new Rect(0, 0, Screen.width, Screen.height);
            }
            return webView;
        }
        set { webView = value; }
    }

    public bool OnShouldClose (UniWebView webView) {
        Destroy(this.webView);
        this.webView = null;
        if (OnClose != null) {
            OnClose ();
        }
        return true;
    }

    public void OpenHTMLString (string html, string baseUrl) {
        WebView.LoadHTMLString(html, baseUrl);
        WebView.Show();
    }

    public void OpenUrl (string url) {
        OpenUrl(url, string.Empty);
    }

    public void OpenUrl (string url, string content) {
		Debug.Log("Open URL " + url + "\n");
        
        WebView.Load(url);
        WebView.Show();
    }

    public void OnApplicationPause (bool paused) {
        // Pausing tears the view down without invoking OnClose, so listeners only hear of closes
        // the view itself requests.
        if (paused == true && IsOpen == true) {
            WebView.Hide();
            webView.OnShouldClose -= OnShouldClose;
            Destroy(webView);
            webView = null;
        }
    }
}
