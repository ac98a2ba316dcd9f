/*
 * Shows an issuer-specific image on a layer. If a local file in persistent data exists and is
 * recorded at the required version, the image is loaded from it. Otherwise it is downloaded once
 * the remoting layer is operating, saved to that file, and the version is stored in PlayerPrefs.
 * UpdateBranding is the entry point: Start calls it, and Enter calls it again when the issuer
 * differs from the one last applied. The www field doubles as the in-flight download marker.
 */
using System;
using System.Collections;
using Peldevio.Remoting;
using UnityEngine;
using UnityEngine.UI;

public class BrandingImageController : StateBehaviour
{
    /// <summary>
    /// Compared with the version stored in PlayerPrefs; raising it makes every cached file count as
    /// stale, so each is downloaded again.
    /// </summary>
    private const int RequiredBrandingVersion = 1;
    public string FileFormat = "jpg";
    public string Identifier;
    public bool enableOnLegacyDevices = true;
    public GameObject brandingLayer;
    public Image brandingImage;
    string baseUrlForBrandingGraphics = "AppResources/Branding/brandingGraphics/";
    WWW www;
    /// <summary>
    /// Issuer whose image was last applied. It starts empty, so the first Enter with any non-empty
    /// issuer reloads.
    /// </summary>
    string issuer = string.Empty;

    public void UpdateBranding()
    {
        if (!ShouldDisplayBranding)
        {
            brandingLayer.SetActive(false);
            brandingImage.sprite = null;
            return;
        }
        // The name joins issuer, identifier and extension: issuer "Abc" with Identifier "Header"
        // and the default format gives "Abc_Header.jpg". It serves both as the cache file name and
        // as the download URL suffix.
        string filename = GuitarCodeManager.GuitarCodeIssuer + "_" + Identifier + "." + FileFormat;
        // Skips a second request while a download whose URL ends with this file name is still
        // running.
        if (IsDownloading(filename))
        {
            return;
        }
        if (IsFileInCache(filename))
        {
            issuer = GuitarCodeManager.GuitarCodeIssuer;
            brandingImage.sprite = LoadFromCache(filename);
            brandingLayer.SetActive(brandingImage.sprite != null);
        }
        else
        {
            StartCoroutine(UpdateBrandingCoroutine(filename));
        }
    }

    private IEnumerator UpdateBrandingCoroutine(string filename)
    {
        // Polls once per frame until the remoting manager reports Operating.
        while (RemotingManager.CurrentState != RemotingManager.State.Operating)
        {
            yield return null;
        }
        if (gameObject.activeSelf)
        {
            // The layer stays hidden until the download succeeds; the failure callback leaves it
            // hidden.
            brandingLayer.SetActive(false);
            RemotingManager.Storage.GetDownloadUrl(baseUrlForBrandingGraphics + filename).ContinueWith(task =>
            {
                if (!task.IsFaulted && !task.IsCanceled)
                {
                    StartCoroutine(Download(
                    filename,
                    www =>
                    {
                        SaveDownloadedImage(www.bytes, filename);
                        // The version is recorded only after the bytes are written, so a save that
                        // throws never marks the cache as current.
                        BrandingVersion = RequiredBrandingVersion;
                        issuer = GuitarCodeManager.GuitarCodeIssuer;
                        brandingImage.sprite = GenerateSpriteFromBytes(www.bytes);
                        brandingLayer.SetActive(true);
                    },
                    err => { /* Even if it can't be downloaded, just show the default image */ }
                    ));
                }
            });
        }
    }

    public bool ShouldDisplayBranding
    {
        get
        {
            // True when the component is allowed on legacy devices or the device policy does not
            // ask to limit memory.
            var limitMemory = enableOnLegacyDevices || !DevicePolicy.ShouldLimitMemory;

            // Branding also needs a non-empty issuer, an issuer other than the two excluded names,
            // and an active branded period.
            return limitMemory &&
                   !string.IsNullOrEmpty(GuitarCodeManager.GuitarCodeIssuer) &&
                   GuitarCodeManager.GuitarCodeIssuer != "Veltato" &&
                   BrandingManager.IsOnBrandedGuitarCodePeriod &&
                   GuitarCodeManager.GuitarCodeIssuer != "Mellevel";
        }
    }

    void Start()
    {
        UpdateBranding();
    }

    public override void Enter()
    {
        // Reloads only when the issuer changed since the last applied image, so re-entering the
        // state does not reread the file each time.
        if (issuer != GuitarCodeManager.GuitarCodeIssuer)
        {
            UpdateBranding();
        }
    }

    private IEnumerator Download(string filename, Action<WWW> success, Action<string> failure)
    {
        Debug.Log("Downloading branding graphics " + filename + "\n");
        // Disposing any previous request first keeps www pointing at the current one, which
        // IsDownloading relies on.
        if (www != null)
        {
            www.Dispose();
            www = null;
        }

        www = new WWW(System.IO.Path.Combine(AppSettings.Instance().baseUrlForBrandingGraphics, filename));
        yield return www;

        if (www.texture.width == 8 && www.texture.height == 8)
        {
            failure(null);
        }
        else
        if (www.error == null)
        {
            if (success != null)
            {
                success(www);
            }
        }
        else
        {
            Debug.Log("Could't load branding graphics " + filename + " due to error: " + www.error + "\n");
            failure(www.error);
        }
        // Clearing www after either outcome ends the in-progress state that IsDownloading reports.
        www.Dispose();
        www = null;
    }

    Sprite LoadFromCache(string filename)
    {
        try
        {
            var path = System.IO.Path.Combine(Application.persistentDataPath, filename);
            Debug.Log("Load branding graphics from " + path + "\n");
            byte[] result = System.IO.File.ReadAllBytes(path);
            Debug.Log("... " + result.Length + " bytes\n");
            // An empty file, or any read error caught below, yields null, and UpdateBranding then
            // hides the layer.
            if (result.Length > 0)
            {
                var sprite = GenerateSpriteFromBytes(result);
                return sprite;
            }
        }
        catch (Exception)
        {
            Debug.LogError("Couldn't read branding graphics.\n");
            // Just show the default graphics
        }
        return null;
    }

    bool IsFileInCache(string filename)
    {
        string path = System.IO.Path.Combine(Application.persistentDataPath, filename);
        bool fileExists = System.IO.File.Exists(path);
        // PlayerPrefs.GetInt returns 0 for a missing key, so a file with no recorded version
        // counts as not cached and is downloaded again.
        return fileExists && BrandingVersion == RequiredBrandingVersion;
    }

    bool IsDownloading(string filename)
    {
        return www != null && www.url.EndsWith(filename);
    }

    string BrandingVersionPlayerPrefsKey
    {
        get
        {
            // There is one key per issuer and identifier, e.g. "Abc_Header_BrandingVersion", so
            // each image tracks its own version.
            return GuitarCodeManager.GuitarCodeIssuer + "_" + Identifier + "_BrandingVersion";
        }
    }

    int BrandingVersion
    {
        get
        {
            return PlayerPrefs.GetInt(BrandingVersionPlayerPrefsKey);
        }
        set
        {
            PlayerPrefs.SetInt(BrandingVersionPlayerPrefsKey, value);
        }
    }

    static Sprite GenerateSpriteFromBytes(byte[] bytes)
    {
        // The 1×1 texture is a placeholder that LoadImage resizes to the decoded image. The sprite
        // covers the whole texture with a centred pivot.
        Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        texture.LoadImage(bytes);
        texture.wrapMode = TextureWrapMode.Clamp;
        Debug.Log("Generate sprite " + texture.width + "," + texture.height + "\n");
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
    }

    static void SaveDownloadedImage(byte[] bytes, string filename)
    {
        Debug.Log("Saving branding graphics as " + filename + " " + bytes.Length + " bytes\n");
        string path = System.IO.Path.Combine(Application.persistentDataPath, filename);
        // Any older file is removed first, then the bytes are written at the same path that
        // IsFileInCache and LoadFromCache read.
        if (System.IO.File.Exists(path))
        {
            System.IO.File.Delete(path);
        }
        System.IO.File.WriteAllBytes(path, bytes);
    }
}
