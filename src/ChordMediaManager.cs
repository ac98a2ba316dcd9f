/*
 * Supplies chord imagery, colors, tutorial video URLs and local video paths to the rest of the app
 * through static methods backed by one scene instance. Awake records that instance and fills the
 * video lookup. Start copies the inspector fonts and offsets into static properties and requests
 * the current image bundle. Each skin change rebuilds the background, symbol and map lookups.
 * Composite label sprites are drawn on demand, cached per chord and destroyed together by
 * PurgeChordSymbols, while chord stills come asynchronously from an asset bundle, with a fallback
 * level.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Utility;
using UnityEngine.UI.Extensions;

public class ChordMediaManager : MonoBehaviour {
    /* Increment this every time we need to force re-download */
    private const int ImageBundleVersion = 1;

    public Sprite[] chordSymbolSprites;
    /// <summary>
    /// Each name must contain an underscore, and the text between the first and second underscore
    /// becomes the lookup key; for example, a sprite named "map_Am" is stored under "Am".
    /// </summary>
    public Sprite[] chordMapSprites;

    [Header("Chord Background")]
    public string[] chordBackgroundImageNames;

    [Header("Chord Label")]
    public Font   labelFont;
    public Texture2D labelTexture;
    /// <summary>
    /// The Y offset applies only when a detail symbol is drawn as well; a bare label is drawn at y
    /// 0.
    /// </summary>
    public int    labelYOffset;
    public int    labelSpacing;

    [Header("Chord Smaller Label")]
    public Font   smallLabelFont;
    public Texture2D smallLabelTexture;
    public int    smallLabelYOffset;
    public int    smallLabelSpacing;

    [Header("Chord Detail")]
    public Font   detailFont;
    public Texture2D detailTexture;
    public int    detailYOffset;
    public int    detailSpacing;

    [Serializable]
    public struct ChordVideo
    {
        public string name;
        public string url;

        public ChordVideo(string name, string url)
        {
            this.name = name;
            this.url = url;
        }
    }

    /// <summary>
    /// Names must be unique, because Awake copies them into a static lookup and a later duplicate
    /// overwrites an earlier one.
    /// </summary>
    [Header("Chord Tutorial Videos")]
    [SerializeField] private ChordVideo[] chordTutorialVideos = {
        new ChordVideo("A", "https://www.youtube.com/embed/xeWbF7IKrlo?fs=0&rel=0"),
        new ChordVideo("Am", "https://www.youtube.com/embed/JWoOZGnqTO4?fs=0&rel=0"),
        new ChordVideo("B", "https://www.youtube.com/embed/8sh9a6HzM9Y?fs=0"),
        new ChordVideo("Bm", "https://www.youtube.com/embed/-uJP2rWbMig?fs=0"),
        new ChordVideo("C", "https://www.youtube.com/embed/IfD-E9jpecE?fs=0&rel=0"),
        new ChordVideo("D", "https://www.youtube.com/embed/N0Mc68DvGDU?fs=0&rel=0"),
        new ChordVideo("Dm", "https://www.youtube.com/embed/WOGUZQjzJNE?fs=0&rel=0"),
        new ChordVideo("E", "https://www.youtube.com/embed/N4HL4oJ8NJQ?fs=0&rel=0"),
        new ChordVideo("Em", "https://www.youtube.com/embed/uS2f_5AZpRQ?fs=0&rel=0"),
        new ChordVideo("F", "https://www.youtube.com/embed/bWj6MGrcz64?fs=0&rel=0"),
        new ChordVideo("G", "https://www.youtube.com/embed/gEzwpqmt2gc?fs=0&rel=0"),
    };

    [Serializable]
    public struct ChordColor
    {
        /// <summary>
        /// Matched against ChordService.BaseNoteForChord of a chord, not against the full chord
        /// name.
        /// </summary>
        public string chord;
        public Color color;
    }

    [Header("Chord Colors")]
    public ChordColor[] chordColors;

    /// <summary>
    /// Static and filled in Awake from chordTutorialVideos; the keys are the exact chord names
    /// given there.
    /// </summary>
    private static Dictionary<String, String> chordToTutorialVideoUrl = new Dictionary<String, String>();

    [SerializeField]
    private string defaultImageBundle = "chordstillsfourchords";
    [SerializeField]
    private string defaultDownloadUrl = String.Empty;

    private string imageBundle = String.Empty;
    /// <summary>
    /// Every static accessor goes through instance, so they all throw until some ChordMediaManager
    /// has run Awake.
    /// </summary>
    public static string DefaultImageBundle {
        get { return instance.defaultImageBundle; }
    }
    public static string ImageBundle {
        get { return instance.imageBundle; } 
        // Setting a non-empty name starts loading that bundle right away with the current
        // DownloadUrl, so DownloadUrl must be set first; an empty name only clears the field.
        set {
            instance.imageBundle = value;
            if (!String.IsNullOrEmpty(instance.imageBundle)) {
                AssetBundleManager.LoadAssetBundle(ImageBundle, ImageBundleVersion, DownloadUrl);
            }
        }
    }
    private string downloadUrl = String.Empty;
    public static string DownloadUrl {
        get { return instance.downloadUrl; }
        set { instance.downloadUrl = value; }
    }

    /// <summary>
    /// Becomes true only at the end of ExtractOnboardVideoCoroutine, after every file has been
    /// written.
    /// </summary>
    public static bool hasExtractedChordVideos = false;

    /// <summary>
    /// Static copies of the inspector values, set in Start, so that the static drawing code can
    /// reach them without an instance.
    /// </summary>
    private static Font    LabelFont         { get; set; }
    private static Texture2D    LabelTexture      { get; set; }
    private static int     LabelYOffset      { get; set; }
    private static int     LabelSpacing      { get; set; }
    private static Font    SmallLabelFont    { get; set; }
    private static Texture2D    SmallLabelTexture { get; set; }
    private static int     SmallLabelYOffset { get; set; }
    private static int     SmallLabelSpacing { get; set; }
    private static Font    DetailFont        { get; set; }
    private static Texture2D    DetailTexture     { get; set; }
    private static int     DetailYOffset     { get; set; }
    private static int     DetailSpacing     { get; set; }

    /* Array of background sprites (by base note) */
    private static Dictionary<String, Sprite> baseNoteToBackground = null;

    /* Dictionary used to map chords to their background+label composite sprites. */
    private static Dictionary<String, Sprite> chordToSprite = new Dictionary<String, Sprite>();
    /// <summary>
    /// Built by CreateMappingDictionaries and null until the first skin change.
    /// </summary>
    private static Dictionary<String, Sprite> chordSymbolDict = null;

    /// <summary>
    /// Null until the first skin change, so ChordMapForChord throws if called before then.
    /// </summary>
    private static Dictionary<String, Sprite> chordMapDict = null;

    private static ChordMediaManager instance;
    private void Awake()
    {
        // The last ChordMediaManager to wake becomes the one all static members use.
        instance = this;
        imageBundle = defaultImageBundle;
        downloadUrl = defaultDownloadUrl;
        foreach (ChordVideo cv in chordTutorialVideos) {
            chordToTutorialVideoUrl[cv.name] = cv.url;
        }
    }

    /// <summary>
    /// Maps each level to the word used in still asset names and video file names; for example,
    /// Medium with "Am" gives "Am_Half".
    /// </summary>
    private static readonly Dictionary<ChordLevel, String> chordLevelToSuffix = new Dictionary<ChordLevel, String>()
    {
        {ChordLevel.Easy, "Easy"},
        {ChordLevel.Medium, "Half"},
        {ChordLevel.Hard, "Full"},
        {ChordLevel.Advanced, "Advanced"}
    };

    // Use this for initialization
    private void Start()
    {
        // Start does not build the mapping dictionaries itself; they are built when SkinManager
        // reports a skin change.
        SkinManager.Instance.onSkinWasChanged += OnSkinWasChanged;
        LabelFont = labelFont;
        LabelTexture = labelTexture;
        LabelYOffset = labelYOffset;
        LabelSpacing = labelSpacing;
        SmallLabelFont = smallLabelFont;
        SmallLabelTexture = smallLabelTexture;
        SmallLabelYOffset = smallLabelYOffset;
        SmallLabelSpacing = smallLabelSpacing;
        DetailFont = detailFont;
        DetailTexture = detailTexture;
        DetailYOffset = detailYOffset;
        DetailSpacing = detailSpacing;
        // Routed through the static setter so the bundle download starts; Awake already set the
        // field, so this line only triggers the load.
        ChordMediaManager.ImageBundle = imageBundle;
    }

    public void OnSkinWasChanged()
    {
        CreateMappingDictionaries();
    }

    IEnumerator ExtractOnboardVideoCoroutine() {        

        // CreateDirectory does not fail if the folder already exists.
        Directory.CreateDirectory(Application.persistentDataPath + "/ChordVideos");
        
        string[] chords = {"A", "Am", "B", "Bm", "C", "D", "Dm", "E", "Em", "F", "G"};
        string[] lvls = {"Easy", "Half", "Full"};

        foreach (var l in lvls) {
            foreach (var c in chords) {                
                // Easy videos exist only for major chords, so any name containing "m" is skipped:
                // 7 Easy files plus 11 each for Half and Full, 29 in all.
                if (l == "Easy" && c.Contains("m")) continue;            
                
                var assetPath = Path.Combine(Application.streamingAssetsPath, "ChordVideos/" + c + "_" + l + ".mp4");
                var filepath = Path.Combine(Application.persistentDataPath, "ChordVideos/" + c + "_" + l + ".mp4");

                WWW f = new WWW(assetPath);

                // Polls until the read completes, checking every 0.1 seconds.
                while (!f.isDone) {
                    yield return new WaitForSeconds(0.1f);
                }

                // Overwrites any existing copy of the same file.
                File.WriteAllBytes(filepath, f.bytes);
                f.Dispose();
            }
        }
        
        yield return new WaitForSeconds(1f);

        hasExtractedChordVideos = true;
        Debug.Log("Extracted chord videos");
        // Records the app version under this key once all files are written.
        PlayerPrefs.SetString("ChordVideosExtractedForVersion", AppSettings.version);
        PlayerPrefs.Save();
    }

    /* Cache the pairing of base notes to background images and chords to action symbols. */
    private void CreateMappingDictionaries() {
        // Cached composites were drawn on the old skin's backgrounds, so they are destroyed before
        // the lookups are rebuilt.
        PurgeChordSymbols();
        baseNoteToBackground = new Dictionary<String, Sprite>();
        for (int i = 0; i < chordBackgroundImageNames.Length; ++i) {
            baseNoteToBackground[ChordService.BaseNotes[i]] = SkinManager.Instance.GetSpriteForElement(chordBackgroundImageNames[i]);
        }

        // Create a dictionary of chord names to chord symbols,
        // keyed by the part of the sprite name before the '@'
        chordSymbolDict = new Dictionary<String, Sprite>();
        foreach (Sprite sprite in chordSymbolSprites) {
            string name = sprite.name.Split('@')[0];
            // Add throws if two sprites share the same part before '@'.
            chordSymbolDict.Add(name, sprite);
        }

        // Chord map dict
        chordMapDict = new Dictionary<string, Sprite>();
        foreach (Sprite sprite in chordMapSprites) {
            // Index 1 is the text between the first and second underscore; a name without '_'
            // throws here, and a duplicate key makes Add throw.
            string name = sprite.name.Split('_')[1];
            chordMapDict.Add(name, sprite);
        }
    }
    
    /* The legacy method for generating chord symbol + background texture via code. */
    private static Sprite CreateSpriteForChord(String chord) {
        UnityEngine.Debug.Log($"Create sprite for {chord}\n");
        // Only this 256x256 region is copied and turned into the sprite, even though the texture
        // takes the background's full size.
        Rect spriteDimensions = new Rect(0, 0 , 256, 256);
        String baseNote = ChordService.BaseNoteForChord(chord);
        String type = ChordService.TypeForChord(chord);
        // Backgrounds are looked up by the first character of the base note only.
        Sprite background = baseNoteToBackground[baseNote.Substring(0,1)];
        // Created with mipmaps and in linear color space.
        Texture2D tex = new Texture2D(background.texture.width, background.texture.height,
                                      TextureFormat.ARGB32, true, true);
        tex.DrawTexture(spriteDimensions, background.texture, spriteDimensions);
        /* Combine the base note with the "m" if it is a minor chord */
        String baseStr = baseNote;
        if (ChordService.IsMinor(chord)) baseStr += "m";

        /* For minor chords the leading character of the type is dropped to get the symbol. */

        String symbol = ChordService.IsMinor(chord) ? type.Substring(1) : type;

        // Labels of one or two characters, such as "A" or "Am", use the large label font; three or
        // more, such as a two-character base note plus "m", use the smaller one.
        if (baseStr.Length < 3) {
            // With no symbol the label is drawn at y 0; otherwise the label moves to its Y offset
            // and the symbol is drawn at DetailYOffset.
            if (symbol == null || symbol.Length == 0) {
                tex.DrawText(baseStr, 0, 0, LabelFont, LabelTexture, spacing: LabelSpacing);
            } else {
                tex.DrawText(baseStr, 0, LabelYOffset, LabelFont, LabelTexture, spacing: LabelSpacing);
                tex.DrawText(symbol, 0, DetailYOffset, DetailFont, DetailTexture, spacing: DetailSpacing);
            }
        } else {
            if (symbol == null || symbol.Length == 0) {
                tex.DrawText(baseStr, 0, 0, SmallLabelFont, SmallLabelTexture, spacing: SmallLabelSpacing);
            } else {
                tex.DrawText(baseStr, 0, SmallLabelYOffset, SmallLabelFont, SmallLabelTexture, spacing: SmallLabelSpacing);
                tex.DrawText(symbol, 0, DetailYOffset, DetailFont, DetailTexture, spacing: DetailSpacing);
            }
        }
        // Uploads the drawn pixels to the GPU; without it the sprite shows the unmodified texture.
        tex.Apply();
        // Pivot at the center, 100 pixels per unit.
        Sprite result = Sprite.Create(tex, spriteDimensions, new Vector2(0.5f, 0.5f), 100);
        return result;
    }

    public static Sprite ChordMapForChord(String chord) {
        // Unknown chords give null, but the lookup itself throws if no skin change has built it
        // yet.
        if (!chordMapDict.ContainsKey(chord)) {
            return null;
        }
        return chordMapDict[chord];
    }

    /* Create a back-ground + chord symbol sprite/texture if it has not already been loaded. */
    public static Sprite ChordSymbolForChord(String chord) {
        // The composite is drawn once per chord and reused until PurgeChordSymbols runs.
        if (!chordToSprite.ContainsKey(chord)) {
            chordToSprite[chord] = CreateSpriteForChord(chord);
        }
        return chordToSprite[chord]; 
    }

    /* To be called when loading new images in case we have run out of available texture memory. */
    public static void PurgeChordSymbols() {
        UnityEngine.Debug.Log("Purge chord symbols.\n");
        // Runtime-created textures and sprites are not freed when the dictionary drops them, so
        // both are destroyed explicitly.
        foreach (Sprite sprite in chordToSprite.Values) {
            Destroy(sprite.texture);
            Destroy(sprite);
        }
        chordToSprite.Clear();
    }

    /* Return a static background for a given chord. */
    public static Sprite ChordBackgroundForChord(String chord) {
        // Uses the whole base note as the key and throws KeyNotFoundException if that note has no
        // background.
        return baseNoteToBackground[ChordService.BaseNoteForChord(chord)];
    }

    public static void ChordStillForChord(String chord, ChordLevel level, Action<Sprite> success, Action failure = null) {

        // Easy stills exist only for the base note, so "Am" becomes "A" and loads "A_Easy".
        if (level == ChordLevel.Easy) {
            chord = chord.Substring(0, 1); // only return base chord for easy 
        }

        UnityEngine.Debug.Log($"Request bundle {ImageBundle} for chord {chord}\n");
        // The callback runs once the bundle is loaded; failure is passed on if the bundle itself
        // cannot be loaded.
        AssetBundleManager.LoadAssetBundle(ImageBundle, ImageBundleVersion, DownloadUrl, (loader) => {
            Log.Message($"Load chord texture for {chord}");
            var asset = chord + "_" + chordLevelToSuffix[level];
            // If the level's still is missing, the Full still is tried instead, so "Am_Half" falls
            // back to "Am_Full"; failure is called only when that also fails.
            loader.LoadAsset<Sprite>(
                asset,
                success,
                () => {
                    Debug.LogWarning($"Failed to load texture {asset}\n");
                    asset = chord + "_" + chordLevelToSuffix[ChordLevel.Hard];
                    loader.LoadAsset<Sprite>(asset, success, failure);
                }
            );
        }, failure);
    }

    public static string PathForChordVideoForCurrentLevelOfChord(string name)
    {
        // The level is read from the diary manager on every call, not taken as a parameter.
        ChordLevel currentLevel = GuitarDiaryManager.Instance().GetCurrentChordLevel();

        if (currentLevel == ChordLevel.Easy) {
            name = name.Substring(0, 1); // only return base chord for easy 
        }

        // Android reads the copies made by ExtractOnboardVideoCoroutine; other platforms read
        // streaming assets directly.
        if (Application.platform == RuntimePlatform.Android) {
            return Path.Combine(Application.persistentDataPath, "ChordVideos/" + name + "_" + chordLevelToSuffix[currentLevel] + ".mp4");
        }
        return Path.Combine(Application.streamingAssetsPath, "ChordVideos/" + name + "_" + chordLevelToSuffix[currentLevel] + ".mp4");
    }
    
    public static Color GetColorForChord(string chord)
    {
        var baseChord = ChordService.BaseNoteForChord(chord);
        // Linear search in which the first entry whose chord equals the base note wins; white is
        // returned when none matches.
        foreach (var c in instance.chordColors) {
            if (c.chord == baseChord) {
                return c.color;
            }
        }
        return Color.white;
    }
    
    public static string TutorialVideoUrlForChord(string chord)
    {
        // Throws KeyNotFoundException for a chord not listed in chordTutorialVideos.
        return chordToTutorialVideoUrl[chord];
    }


}
