/*
 * Puts a remote image on a set of UI Images, falling back to a default texture. DownloadImage
 * first looks for the file name in a textureCache folder under persistentDataPath and decodes it
 * if present. Otherwise a coroutine fetches url combined with the file name, saves the result to
 * the cache as PNG and reports back. DownloadFinished builds a sprite per target from the
 * downloaded texture only when shouldWait is forceUpdate, and from the default texture in every
 * other case.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DynamicTextureUpdater : MonoBehaviour
{
    /// <summary>
    /// forceUpdate lets a fetched texture be shown, forceDontUpdate always leads to the default
    /// texture, and useCurrent keeps whichever setting is already stored.
    /// </summary>
    public enum WaitingBehaviour
    {
        forceUpdate,
        forceDontUpdate,
        useCurrent
    }

    [SerializeField]
    private Texture2D defaultTexture;

    public Image[] targetGraphics;
    public Texture2D downloadedImage;

    public string downloadURL;

    [SerializeField]
    private WaitingBehaviour shouldWait;

    /// <summary>
    /// Switches the images on the graphics to that passed.
    /// </summary>
    /// <param name="newTexture">New texture.</param>
    public void SwitchImage(Texture2D newTexture)
    {
        // A null texture also reports success but with the default texture, so both branches end
        // in the same sprite rebuild.
        if (newTexture != null)
        {
            downloadedImage = newTexture;
            DownloadFinished(success: true); //set to true because we're using the new texture, default case should be handled below.
        }
        else
        {
            downloadedImage = defaultTexture;
            DownloadFinished(success: true);
        }
    }

    /// <summary>
    /// Downloads an image and applies it to the networked graphic
    /// </summary>
    /// <param name="url">URL.</param>
    public void DownloadImage(string url, string file, WaitingBehaviour type = WaitingBehaviour.forceUpdate)
    {
        string cacheDirectory = Path.Combine(Application.persistentDataPath, "textureCache");
        string directoryFile = Path.Combine(url, file);

        if (type == WaitingBehaviour.useCurrent)
        {
            Debug.Log("Defaulting to current waiting behaviour.");
        }
        else
        {
            shouldWait = type;
        }

        // The cache is keyed only by file name, so equal names from different URLs share one
        // entry.
        if (File.Exists(Path.Combine(cacheDirectory, file)))
        {
            Debug.Log("Loading from cache: " + cacheDirectory);
            // The 1x1 size is only a starting size, because LoadImage resizes the texture to the
            // decoded image.
            downloadedImage = new Texture2D(1, 1);
            downloadedImage.LoadImage(File.ReadAllBytes(Path.Combine(cacheDirectory, file)));
            DownloadFinished(true);
            return;
        }

        downloadURL = directoryFile;

        StartCoroutine(Download(directoryFile, file, DownloadFinished));
    }

    private IEnumerator Download(string url, string file, System.Action<bool> report)
    {
        WWW www = new WWW(url);
        while (!www.isDone)
            yield return null;
        if (www.error == null)
        {
            downloadedImage = www.texture;
            www.Dispose();

            string cacheDirectory = Path.Combine(Application.persistentDataPath, "textureCache");

            if (!Directory.Exists(cacheDirectory))
            {
                Directory.CreateDirectory(cacheDirectory);
            }

            // Re-encodes the texture to PNG before caching, whatever format the server sent.
            File.WriteAllBytes(Path.Combine(cacheDirectory, file), downloadedImage.EncodeToPNG());

            report(true);
        }
        else
        {
            www.Dispose();
            downloadedImage = null;

            report(false);
        }
    }

    private void DownloadFinished(bool success)
    {
        if (success && shouldWait == WaitingBehaviour.forceUpdate)
        {
            foreach (Image updateImage in targetGraphics)
            {
                // Each target must already hold a sprite, since that sprite's pivot is reused for
                // the new one.
                updateImage.sprite = Sprite.Create(downloadedImage, new Rect(0, 0, downloadedImage.width, downloadedImage.height), NormalizedPivot(updateImage.sprite));
            }
        }
        else
        {
            Debug.LogWarning("Download of dynamic graphic from: " + downloadURL + " failed.");

            foreach (Image updateImage in targetGraphics)
            {
                updateImage.sprite = Sprite.Create(defaultTexture, new Rect(0, 0, defaultTexture.width, defaultTexture.height), NormalizedPivot(updateImage.sprite));
            }
        }
    }

    private static Vector2 NormalizedPivot(Sprite sprite)
    {
        return new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
    }
}
