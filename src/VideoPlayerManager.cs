/*
 * Creates a video player from a prefab under the fullscreen canvas, sets its options, stretches it
 * to fill the canvas and starts loading the given URL.
 */
using UnityEngine;

public class VideoPlayerManager : Peldevio.SingletonBehaviour<VideoPlayerManager>
{
    public GameObject videoPlayerPrefab;
    public Canvas fullscreenCanvas;
    
    public void OpenVideoFullscreen (string url, bool autoClose)
    {
        Modules.VideoPlayer.VideoPlayer player =  GameObject.Instantiate(videoPlayerPrefab, fullscreenCanvas.transform).GetComponent<Modules.VideoPlayer.VideoPlayer>();
        // These fields are set before the player's Start runs, so the fade-in takes effect.
        player.animateShowAndHideWithFade = true;
        player.simplifiedMode = false;
        player.autoClose = autoClose;

        player.gameObject.SetActive (true);

        // Anchors from 0 to 1 with zero offsets make the player fill its parent canvas.
        player.RectTransform.anchorMin = new Vector2 (0, 0);
        player.RectTransform.anchorMax = new Vector2 (1, 1);
        player.RectTransform.offsetMin = new Vector2 (0, 0);
        player.RectTransform.offsetMax = new Vector2 (0, 0);

        player.Open (url);
    }

}
