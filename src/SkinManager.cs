/*
 * Holds the inspector-defined skins, selects the active one by name, and supplies colors, text
 * styles, layout templates and sprites to the skinned UI components. In play mode LoadCurrentSkin
 * loads the skin's asset bundle asynchronously and fills a sprite table keyed by asset base name.
 * It then raises onSkinWasChanged once every asset load has ended; the elements subscribe to that
 * event in Awake. In edit mode it calls the image and text elements directly instead. Colors come
 * from a per-skin table indexed by the SkinnedColor enum, so the two must stay in the same order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.IO;
using Object = UnityEngine.Object;

/// <summary>
/// Controls which skin is being used for the UI. Skins are split into assets bundles that contain different key-value mappings.
/// Every skin has the same keys but different values. 
/// This object persists through scene loads and is also a singleton, so there is only ever one skin manager loaded at a time.
/// In the editor, it will refresh UI elements immediately when the skin values are changed, but in the game, this is uneccessary and doesn't happen.
/// </summary>
[ExecuteInEditMode]
public class SkinManager : MonoBehaviour
{
    private static SkinManager _instance;
    /// <summary>
    /// Play-mode sprite table, rebuilt each time a skin bundle finishes loading and keyed by file
    /// name without folder or extension.
    /// </summary>
    private Dictionary<string, Sprite> skinSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Raised only from the bundle-loaded path, after the last asset load succeeds or fails.
    /// </summary>
    public Action onSkinWasChanged;

    public enum FontStyle
    {
        Preserve,
        AllCaps,
        AllLower,
        FirstCapital
    }

    public enum SkinnedColor
    {
        Preserve,
        /// <summary>
        /// NotSet and NONE are aliases of Preserve (0), which the skinned elements treat as leaving
        /// their current color alone.
        /// </summary>
        NotSet = Preserve,
        NONE = Preserve,
        White,
        MainIcon,
        IconHighlight,
        ButtonBase,
        ButtonSecondary,
        ButtonTertiary,
        ButtonIcon,
        ListElementText,
        CategoryElementSecondaryText,
        PopupTitleDetail,
        TabIconColor,
        FadeColor,
        OneStarScoreColor,
        TwoStarScoreColor,
        ThreeStarScoreColor,
        OneStarScoreColorSecondary,
        TwoStarScoreColorSecondary,
        ThreeStarScoreColorSecondary,
        ProgressPointOutlineColor,
        SelectionIconOutline,
        BlurOverlay,
        Highlight,
        BeatFlash,
        ButtonDisabled,
        PurchaseButton,
        introScreenButtonColor

    }

    public SkinManager.Skin[] availableSkins;

    public SkinManager.Skin currentSkin;

    /// <summary>
    /// Lazily finds the manager by its scene path and caches it. It returns null when no such
    /// object exists, which the elements' OnDestroy handlers check for.
    /// </summary>
    public static SkinManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var instanceObject = GameObject.Find("/Managers/SkinManager");
                if (instanceObject != null)
                {
                    _instance = GameObject.Find("/Managers/SkinManager").GetComponent<SkinManager>();                
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (Application.isPlaying)
        {
            Debug.Log("Reset skin.\n");
            // If the default name matches no entry, LoadCurrentSkin then runs with empty names
            // rather than a skin selected while editing.
            currentSkin.name = string.Empty;
            currentSkin.bundleName = string.Empty;
        }
        LoadDefaultSkin();
    }

    void OnDestroy()
    {
        Debug.Log("Destroy skin manager.\n");
        // Clearing the cache lets the next Instance call search the scene again.
        _instance = null;
    }

    public void LoadDefaultSkin()
    {
        if (availableSkins != null)
        {
            LoadSkin(AppSettings.DefaultSkin);
        }
    }

    public void LoadSkin(string name)
    {
        Debug.Log("Load skin " + name + "\n");
        // Linear search in which the first matching name wins. If nothing matches, currentSkin is
        // left as it was and is still reloaded.
        for (int i = 0; i < availableSkins.Length; i++)
        {
            if (availableSkins[i].name == name)
            {
                currentSkin = availableSkins[i];
                break;
            }
        }
        LoadCurrentSkin();
    }

    public void LoadCurrentSkin()
    {
        Debug.Log("Load current skin " + currentSkin.name + "\n");

        if (Application.isPlaying)
        {
            // Asynchronous: the new sprites are unavailable until OnAssetBundleLoaded runs.
            AssetBundleManager.LoadAssetBundle(currentSkin.bundleName, 1, string.Empty, OnAssetBundleLoaded);
        }
        else
        {
            // Edit mode refreshes only image and text elements here; the other skinned elements
            // update from their own Awake.
            var skinnedImageElements = GameObject.FindObjectsOfType<SkinnedImageElement>();
            for (int i = 0; i < skinnedImageElements.Length; i++)
            {
                skinnedImageElements[i].OnSkinWasChanged();
            }

            var skinnedTextElements = GameObject.FindObjectsOfType<SkinnedTextElement>();
            for (int i = 0; i < skinnedTextElements.Length; i++)
            {
                skinnedTextElements[i].OnSkinWasChanged();
            }
        }
    }

    public void ClearImageReferences()
    {
        var skinnedImageElements = GameObject.FindObjectsOfType<SkinnedImageElement>();
        for (int i = 0; i < skinnedImageElements.Length; i++)
        {
            skinnedImageElements[i].ClearReference();
        }
    }

    public void OnAssetBundleLoaded(AssetBundleManager.AssetLoader loader)
    {
        Debug.Log("Loaded skin assets from " + loader.AssetBundle.name + " assset bundle.\n");
        // Clearing first means sprite lookups, including the "transparent" fallback, miss until
        // the matching sprite arrives.
        skinSprites.Clear();
        var assetNames = loader.AssetBundle.GetAllAssetNames();
        // Counts outstanding loads. Both the success and failure callbacks decrement it, so the
        // event fires once the last load ends either way; a bundle with no assets never fires it.
        int count = assetNames.Length;
        foreach (var name in assetNames)
        {
            loader.LoadAsset<Sprite>(name, sprite =>
            {
                // The key is the second-to-last piece after splitting on '/' and '.', e.g.
                // "assets/skins/dark/play.png" gives "play". Dictionary.Add throws if two assets
                // reduce to the same key.
                var pref = name.Split(new char[] { '/', '.' });
                skinSprites.Add(pref[pref.Length - 2], sprite);
                count--;
                if (count == 0 && onSkinWasChanged != null)
                {
                    onSkinWasChanged();
                }
            },
            () =>
            {
                count--;
                if (count == 0 && onSkinWasChanged != null)
                {
                    onSkinWasChanged();
                }
            });
        }
    }

    public Color GetColor(SkinnedColor color)
    {
        return currentSkin.ColorForSkinnedColor(color);
    }

    public TextStyle GetTextStyle(string name)
    {
        // The first style with a matching name wins; unknown names fall back to defaultStyle.
        for (int i = 0; i < currentSkin.textStyles.Length; i++)
        {
            if (name == currentSkin.textStyles[i].name)
            {
                return currentSkin.textStyles[i];
            }
        }
        return currentSkin.defaultStyle;
    }

    public RectTransform GetLayout(string name)
    {
        for (int i = 0; i < currentSkin.layouts.Length; i++)
        {
            if (name == currentSkin.layouts[i].name)
            {
                // Returns the template RectTransform itself; SkinnedLayoutElement copies values
                // out of it rather than changing it.
                return currentSkin.layouts[i].transform;
            }
        }
        return null;

    }

    public Texture2D GetTextureForElement(string elementName)
    {
        // In play mode this returns null even for a known element.
        if (Application.isPlaying)
        {
            if (!skinSprites.ContainsKey(elementName))
            {
                return null;
            }
            return null;
        }
        else
        {
            // The editor lookup tries Assets/Editor/Skins/<skin>/<element>.png first, then .jpg,
            // and returns null when neither file exists.
            string fileName = "Assets/Editor/Skins/" + currentSkin.name + "/" + elementName + ".png";
            Texture2D rawImage = LoadTextureFromFile(fileName);

            if (rawImage == null)
            {
                fileName = "Assets/Editor/Skins/" + currentSkin.name + "/" + elementName + ".jpg";
                rawImage = LoadTextureFromFile(fileName);
            }

            if (rawImage != null)
            {
                return rawImage;
            }
            else
            {
                return null;
            }
        }
        
    }

    public Sprite GetSpriteForElement(string elementName)
    {
        if (Application.isPlaying)
        {
            if (!skinSprites.ContainsKey(elementName))
            {

                // Missing elements fall back to the sprite keyed "transparent". The image and
                // button elements disable themselves when their sprite is named "transparent".
                if (skinSprites.ContainsKey("transparent"))
                {
                    return skinSprites["transparent"];
                }
                return null;
            }
            return skinSprites[elementName];
        }
        else
        {
            // Edit mode never supplies sprites, so skinned images are disabled there.
            return null;
        }
    }

    private Texture2D LoadTextureFromFile(string path)
    {
        if (File.Exists(path))
        {
            var imageData = File.ReadAllBytes(path);
            // The 2×2 size is a placeholder; LoadImage resizes the texture to the decoded file.
            var tex = new Texture2D(2, 2);
            tex.LoadImage(imageData);
            return tex;
        }
        return null;
    }

    [Serializable]
    public class TextStyle
    {
        public string name;
        public Font font;
        /// <summary>
        /// SkinnedTextElement rewrites the text's case from this; Preserve leaves the text
        /// untouched.
        /// </summary>
        public FontStyle style;
        public Color fontColor;
        public bool hasOutline;
        public int outlineStrength;
    }

    [Serializable]
    public class Layout
    {
        public string name;
        /// <summary>
        /// Template whose anchors, pivot, anchored position and size SkinnedLayoutElement copies.
        /// </summary>
        public RectTransform transform;
    }

#pragma warning disable 0649

    /// <summary>
    /// Skin is a struct, so currentSkin is a copy of the chosen entry; Awake's clearing of its
    /// names does not alter availableSkins.
    /// </summary>
    [Serializable]
    public struct Skin
    {
        public string name;
        public string bundleName;

        [Header("Colors")]
        public Color mainIconColor;
        public Color tabIconColor;
        public Color tabIconOutlineColor;
        public Color highlightIconColor;
        public Color highlightColor;
        public Color buttonBaseColor;
        public Color buttonSecondaryColor;
        public Color buttonTertiaryColor;
        public Color buttonIconColor;
        public Color listElementTextColor;
        public Color categoryElementSecondaryTextColor;
        public Color selfAssGoodColor;
        public Color selfAssMediumColor;
        public Color selfAssBadColor;
        public Color lyricsFillColor;
        public Color lyricsUnfilledColor;
        public Color popupTitleDetailColor;
        public Color fadeColor;
        public Color blurOverlayColor;
        public Color beatFlashColor;
        public Color buttonDisabledColor;
        public Color purchaseButtonColor;
        public Color introScreenButtonColor;

        [Header("Diary Colors")]
        public Color oneStarScoreColor;
        public Color twoStarScoreColor;
        public Color threeStarScoreColor;
        public Color oneStarScoreColorSecondary;
        public Color twoStarScoreColorSecondary;
        public Color threeStarScoreColorSecondary;
        public Color progressPointOutlineColor;

        [Header("Text")]
        public TextStyle defaultStyle;
        public TextStyle[] textStyles;
        public Font lyricFont;
        public TMP_FontAsset lyricTMPAsset;
        public bool tmpAssetIsInItalics;

        [Header("Layout")]
        public Layout[] layouts;

        [Header("Misc")]
        public bool usesSelectionIconOutline;
        public ParticleSystem rippleParticles;

        /// <summary>
        /// Table built on the first ColorForSkinnedColor call on this copy and reused afterwards.
        /// Later changes to the color fields are not reflected in it.
        /// </summary>
        private Color[] indexToSkinnedColor;

        public Color ColorForSkinnedColor(SkinnedColor color)
        {
            if (indexToSkinnedColor == null)
            {
                // Entry i belongs to enum value i. Preserve (0) and White (1) are white, MainIcon
                // (2) is mainIconColor, and SelectionIconOutline (20) is tabIconOutlineColor. A
                // new enum value needs its color inserted at the same position.
                indexToSkinnedColor = new Color[] {
                    Color.white,
                    Color.white,
                    mainIconColor,
                    highlightIconColor,
                    buttonBaseColor,
                    buttonSecondaryColor,
                    buttonTertiaryColor,
                    buttonIconColor,
                    listElementTextColor,
                    categoryElementSecondaryTextColor,
                    popupTitleDetailColor,
                    tabIconColor,
                    fadeColor,
                    oneStarScoreColor,
                    twoStarScoreColor,
                    threeStarScoreColor,
                    oneStarScoreColorSecondary,
                    twoStarScoreColorSecondary,
                    threeStarScoreColorSecondary,
                    progressPointOutlineColor,
                    tabIconOutlineColor,
                    blurOverlayColor,
                    highlightColor,
                    beatFlashColor,
                    buttonDisabledColor,
                    purchaseButtonColor,
                    introScreenButtonColor
                };
            }

            int index = (int)color;

            // Values past the table's 27 entries give white.
            if (index < indexToSkinnedColor.Length)
            {
                return indexToSkinnedColor[index];
            }
            return Color.white;
        }
    }

#pragma warning restore 0649
}
