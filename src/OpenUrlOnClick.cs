/*
 * Opens the link for the running platform (the iOS one on Apple players, else the Android one)
 * when the button on the same object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenUrlOnClick : MonoBehaviour
{
    public string urlAndroid;
    public string urlIos;

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OpenUrl);
    }

    public void OpenUrl()
    {
        string url = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer ? urlIos : urlAndroid;
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
}
