// Stand-in for the UniWebView plugin: a web view with no screen; it keeps what it was asked to show and loads nothing.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    public event ShouldCloseDelegate OnShouldClose;

    string url, html;
    bool showing, backButtonEnabled, immersive, toolbar;

    public Rect Frame { get; set; }

    public void SetBackButtonEnabled(bool enabled) { backButtonEnabled = enabled; }
    public void SetImmersiveModeEnabled(bool enabled) { immersive = enabled; }
    public void SetShowToolbar(bool show, bool animated = false, bool onTop = true, bool adjustInset = false) { toolbar = show; }

    public void Load(string url) { this.url = url; html = null; }
    public void LoadHTMLString(string htmlString, string baseUrl) { html = htmlString; url = baseUrl; }

    public bool Show() { showing = true; return true; }
    public bool Hide() { showing = false; return true; }

    // The device's back button: closes the view when the listeners agree.
    void Update()
    {
        if (showing && backButtonEnabled && Input.GetKeyUp(KeyCode.Escape) && (OnShouldClose == null || OnShouldClose(this)))
            Destroy(this);
    }
}
