/*
 * Positions and skins a guitar headstock UI for the current brand. Each brand's layout (transforms
 * of the headstock, root, tuner area, tuner helper, knobs, pegs and string endpoints) is kept as
 * JSON in persistent data under a file named from brandName. Initialize must run first to build
 * the layout and string table. CheckBranding picks brandName and calls BrandingChanged, which
 * downloads the brand's layout, saves it locally and reloads it through LoadCustomPositioning.
 * That method also fetches the brand's textures and colors from an asset bundle, then applies the
 * transforms in UpdateHeadstock; SaveCustomPositioning reverses the path.
 */
using Peldevio.Remoting;
using SimpleJSON;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class HeadstockCustomizer : MonoBehaviour {
    // In Inspector fields:
    [SerializeField] private MasterBrandingManager masterBranding;
    /// <summary>
    /// Must carry a RectTransform, because its width and height are saved into the layout and
    /// restored from it.
    /// </summary>
    [SerializeField] private Transform headstock;
    [SerializeField] private Transform tunerArea;
    [SerializeField] private Transform tunerHelper;

    /// <summary>
    /// The knob, nut, washer and string arrays are indexed in parallel by string number. The nut,
    /// washer and both string arrays need at least knobsArray.Length entries, and stringsBotArray
    /// needs at least as many as stringsTopArray.
    /// </summary>
    [SerializeField] private Transform[] knobsArray;
    [SerializeField] private Transform[] handlesArray;
    [SerializeField] private Transform[] highlighsArray;
    [SerializeField] private Transform[] nutsArray;
    [SerializeField] private Transform[] washersArray;
    [SerializeField] private Transform[] stringsTopArray;
    [SerializeField] private Transform[] stringsBotArray;
    /// <summary>
    /// Receive the selected and idle gradients built from the "colorMapping" branding specs.
    /// </summary>
    [SerializeField] private ToggleHighlightText[] gradients;
    /// <summary>
    /// Receive the outline color and width from the "tunerOutlineColor" spec.
    /// </summary>
    [SerializeField] private NicerOutline[] knobOutlines;

    /// <summary>
    /// Each updater gets the brand texture whose name ends in the matching suffix, or null from
    /// FallbackBranding.
    /// </summary>
    public DynamicTextureUpdater knobsUpdater;
    public DynamicTextureUpdater knobsHighlightUpdater;
    public DynamicTextureUpdater pegsUpdater;
    public DynamicTextureUpdater washersUpdater;
    public DynamicTextureUpdater headstockUpdater;
    /// <summary>
    /// Bundle handed in by CheckBranding. When it is null, LoadCustomPositioning requests the
    /// bundle through AssetBundleManager instead.
    /// </summary>
    public AssetBundle branding;

    // FIELDS
    public string brandName;
    /// <summary>
    /// Relative location passed to AssetBundleManager when the branding bundle has to be fetched.
    /// </summary>
    private string brandingBundleUrl = "Branding/assetBundles/";
    /// <summary>
    /// Replaced wholesale by the deserialized layout on each successful load.
    /// </summary>
    public HeadstockLayout headstockLayout;
    private Transform[] knobs;
    private Transform[] pegs;
    private Transform[] washers;
    /// <summary>
    /// Row 0 holds the top endpoints of the strings and row 1 the bottom ones, indexed by string
    /// number.
    /// </summary>
    private Transform[,] strings;

    /// <summary>
    /// Holds whichever JSON was last read from disk, downloaded or produced by a save.
    /// </summary>
    public string JsonSerializedHeadstock;

    /// <summary>
    /// Must run before SaveCustomPositioning or UpdateHeadstock, which index knobs, pegs and
    /// strings. With 6 top strings, the layout arrays get length 6 and strings becomes 2×6.
    /// </summary>
    public void Initialize() {
        headstockLayout = new HeadstockLayout(stringsTopArray.Length);
        knobs = knobsArray;
        pegs = nutsArray;
        washers = washersArray;
        strings = new Transform[2, stringsTopArray.Length];
        for (int i = 0; i < stringsTopArray.Length; i++) {
            strings[0, i] = stringsTopArray[i];
            strings[1, i] = stringsBotArray[i];
        }
    }
    /// <summary>
    /// Picks brandName from the code issuer, then always calls BrandingChanged. Inside the
    /// branded-code period, a different issuer becomes brandName, unless it is null, empty or one
    /// specific name, which map to "default". Outside the period, any non-default brand resets to
    /// "default". Otherwise brandName is kept.
    /// </summary>
    public void CheckBranding(AssetBundle assetBundle = null) {
        branding = assetBundle;
        // When the period is active and the issuer already equals brandName, neither branch
        // matches and the final else leaves brandName unchanged.
        if (BrandingManager.IsOnBrandedGuitarCodePeriod && GuitarDiaryManager.Instance().GetCodeIssuer() != brandName) {
            if (GuitarDiaryManager.Instance().GetCodeIssuer() != null && (GuitarDiaryManager.Instance().GetCodeIssuer() != "Mellevel" && GuitarDiaryManager.Instance().GetCodeIssuer() != string.Empty)) {
                Debug.LogWarning("Current branding is: " + GuitarDiaryManager.Instance().GetCodeIssuer());
                brandName = GuitarDiaryManager.Instance().GetCodeIssuer();
            }
            else {
                brandName = "default";
            }
        }
        else if (!BrandingManager.IsOnBrandedGuitarCodePeriod && brandName != "default") {
            Debug.Log("Defaulting to default");
            brandName = "default";
        }
        else {
            Debug.Log("Branding is default not changing it");
        }
        BrandingChanged();
    }

    /// <summary>
    /// Keyboard shortcuts: L reloads the stored layout, S saves the current transforms, U re-runs
    /// the download.
    /// </summary>
    private void Update() {
        if (Input.GetKeyDown(KeyCode.L)) {
            LoadCustomPositioning();
        }
        if (Input.GetKeyDown(KeyCode.S)) {
            SaveCustomPositioning();
        }
        if (Input.GetKeyDown(KeyCode.U)) {
            BrandingChanged();
        }
    }

    /// <summary>
    /// Overwrites brandName, so later saves and downloads also target the default files.
    /// </summary>
    public void LoadDefaultPositioning() {
        brandName = "default";
        LoadCustomPositioning();
    }
    /// <summary>
    /// Does nothing when no layout file exists for brandName. The textures load independently of
    /// the transforms applied below.
    /// </summary>
    private void LoadCustomPositioning() {
        Debug.Log("Load Custom Positioning: layoutmap_" + brandName + ".txt");

        string fullpath = System.IO.Path.Combine(Application.persistentDataPath, "layoutmap_" + brandName + ".txt");
        JsonSerializedHeadstock = System.IO.File.Exists(fullpath) ? System.IO.File.ReadAllText(fullpath) : null;
        if (JsonSerializedHeadstock != null) {
            // Loading assets
            Debug.Log("Branding is: " + branding);
            if (branding == null) {
                // The success callback receives an AssetLoader and so uses the overload that skips
                // color mapping. On failure, FallbackBranding clears all five textures. Either
                // callback may run after the layout has already been applied.
                AssetBundleManager.LoadAssetBundle(brandName.ToLower() + "_branding", 2, brandingBundleUrl, OpenLoadedBrandingBundle, FallbackBranding);
            }
            else {
                // A bundle that is already present goes through the synchronous overload, which
                // also applies color mapping.
                OpenLoadedBrandingBundle(branding);
            }

            // Deserializing Headstock Json File
            headstockLayout = JsonUtility.FromJson<HeadstockLayout>(JsonSerializedHeadstock);
            headstock.localPosition = headstockLayout.GetHeadstockPosition();
            headstock.localRotation = headstockLayout.GetHeadstockRotation();
            headstock.localScale = headstockLayout.GetHeadstockScale();
            // Width and height are restored relative to the current anchors rather than by
            // assigning sizeDelta directly.
            headstock.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, headstockLayout.GetHeadstockRect().width);
            headstock.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, headstockLayout.GetHeadstockRect().height);
            transform.localPosition = headstockLayout.GetRootPosition();
            transform.localRotation = headstockLayout.GetRootRotation();
            tunerArea.localPosition = headstockLayout.GetTunerPosition();
            tunerArea.localRotation = headstockLayout.GetTunerRotation();
            tunerHelper.localPosition = headstockLayout.GetTunerHelperPosition();
            tunerHelper.localRotation = headstockLayout.GetTunerHelperRotation();
            UpdateHeadstock();
        }
    }
    /// <summary>
    /// Captures the live transforms into headstockLayout and overwrites
    /// layoutmap_&lt;brandName&gt;.txt. Each knob needs children named "HandleImage" and
    /// "Background/Checkmark", because Find returns null otherwise.
    /// </summary>
    private void SaveCustomPositioning() {
        headstockLayout.SetHeadstock(headstock.localPosition, headstock.localRotation, headstock.GetComponent<RectTransform>().rect, headstock.localScale);
        headstockLayout.SetRoot(transform.localPosition, transform.localRotation);
        headstockLayout.SetTunerPosition(tunerArea.localPosition, tunerArea.localRotation);
        headstockLayout.SetTunerHelperPosition(tunerHelper.localPosition, tunerHelper.localRotation);
        for (int i = 0; i < knobsArray.Length; i++) {
            headstockLayout.SetKnob(i, knobs[i].localPosition, knobs[i].localRotation, knobs[i].Find("Background").Find("Checkmark").localPosition, knobs[i].Find("HandleImage").localPosition, knobs[i].Find("Background").Find("Checkmark").localScale, knobs[i].Find("HandleImage").localScale);
            headstockLayout.SetPeg(i, pegs[i].localPosition);
            headstockLayout.SetString(i, strings[0, i].localPosition, strings[1, i].localPosition);
        }
        // The texture-name string fields are serialized as well, but nothing shown ever sets them.
        JsonSerializedHeadstock = JsonUtility.ToJson(headstockLayout);
        // Save assets
        string fullpath = System.IO.Path.Combine(Application.persistentDataPath, "layoutmap_" + brandName + ".txt");
        System.IO.File.WriteAllText(fullpath, JsonSerializedHeadstock);
    }

    public void BrandingChanged() {
        StartCoroutine(BrandingChangedCoroutine());
    }

    /// <summary>
    /// Polls once per frame until remoting is operating, then issues a single download and
    /// finishes.
    /// </summary>
    private IEnumerator BrandingChangedCoroutine() {
        while (RemotingManager.CurrentState != RemotingManager.State.Operating) {
            yield return null;
        }
        // A null or empty brandName requests "default_layout.txt", but the local file name still
        // uses brandName as is. For example, brandName "x" downloads "x_layout.txt" and writes
        // "layoutmap_x.txt".
        RemotingManager.Storage.DownloadText("AppResources/Branding/brandingGraphics/" + (string.IsNullOrEmpty(brandName) ? "default" : brandName) + "_layout.txt").ContinueWith((task) => {
            if (!(task.IsFaulted || task.IsCanceled)) {
                Debug.Log("layout downloaded with no errors");
                // The downloaded text replaces the local copy before loading, so a server layout
                // always wins over edits made earlier with the S key.
                JsonSerializedHeadstock = task.Result;
                // Save assets
                string fullpath = System.IO.Path.Combine(Application.persistentDataPath, "layoutmap_" + brandName + ".txt");
                System.IO.File.WriteAllText(fullpath, JsonSerializedHeadstock);
                // Loading assets
                LoadCustomPositioning();
            }
            else {
                // A failed or cancelled download falls back to the locally stored default layout,
                // if there is one.
                LoadDefaultPositioning();
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Requests each texture asynchronously. The five images switch whenever their callbacks fire,
    /// in no fixed order, and no color mapping is applied on this path.
    /// </summary>
    public void OpenLoadedBrandingBundle(AssetBundleManager.AssetLoader loader) {
        Debug.Log("We have the asset bundle loaded and we are loading the assets");
        loader.LoadAsset<Texture2D>(brandName + "_handle", (Texture2D texture) => {
            knobsUpdater.SwitchImage(texture);
        }, null);
        loader.LoadAsset<Texture2D>(brandName + "_highlight", (Texture2D texture) => {
            knobsHighlightUpdater.SwitchImage(texture);
        }, null);
        loader.LoadAsset<Texture2D>(brandName + "_nut", (Texture2D texture) => {
            pegsUpdater.SwitchImage(texture);
        }, null);
        loader.LoadAsset<Texture2D>(brandName + "_washer", (Texture2D texture) => {
            washersUpdater.SwitchImage(texture);
        }, null);
        loader.LoadAsset<Texture2D>(brandName + "_headstock", (Texture2D texture) => {
            headstockUpdater.SwitchImage(texture);
        }, null);
    }

    /// <summary>
    /// Loads the textures synchronously by name. For brandName "x", the names are "x_handle",
    /// "x_highlight", "x_nut", "x_washer" and "x_headstock".
    /// </summary>
    public void OpenLoadedBrandingBundle(AssetBundle brandingBundle) {
        Debug.Log("We have the asset bundle loaded and we are loading the assets");
        knobsUpdater.SwitchImage(brandingBundle.LoadAsset<Texture2D>(brandName + "_handle"));
        knobsHighlightUpdater.SwitchImage(brandingBundle.LoadAsset<Texture2D>(brandName + "_highlight"));
        pegsUpdater.SwitchImage(brandingBundle.LoadAsset<Texture2D>(brandName + "_nut"));
        washersUpdater.SwitchImage(brandingBundle.LoadAsset<Texture2D>(brandName + "_washer"));
        headstockUpdater.SwitchImage(brandingBundle.LoadAsset<Texture2D>(brandName + "_headstock"));

        // color mapping
        Debug.Log("Loading BrandingSpecifications for HeadstockCustomizer.");
        // Color mapping is read from the "files" node of the master branding specifications. When
        // that node is absent, only the textures change.
        JSONNode brandingSpecs = masterBranding.BrandingSpecifications()["files"];

        if (brandingSpecs != null) {
            JSONNode colorMappingSpecs = brandingSpecs["colorMapping"];
            // Entries with unknown ids are ignored. A later entry with the same id overwrites the
            // effect of an earlier one.
            for (int i = 0; i < colorMappingSpecs.Count; i++) {
                Debug.Log(colorMappingSpecs[i]["id"]);
                // One Gradient instance per entry is shared by every ToggleHighlightText it is
                // assigned to.
                Gradient spec = new Gradient();
                switch (colorMappingSpecs[i]["id"].Value) {
                    case "tunerGradientActive":
                        // The TryParseHtmlString results are ignored, so an unparsable string
                        // still yields a color value that gets used.
                        ColorUtility.TryParseHtmlString(colorMappingSpecs[i]["start"], out Color active1);
                        ColorUtility.TryParseHtmlString(colorMappingSpecs[i]["end"], out Color active2);
                        // Only color keys are set here, leaving the gradient's existing alpha
                        // keys. The colors stay flat before 0.1 and after 0.9.
                        spec.colorKeys = new GradientColorKey[2] { new GradientColorKey(active1, 0.1f), new GradientColorKey(active2, 0.9f) };
                        foreach (var g in gradients) {
                            g.selectedGradient = spec;
                        }
                        break;
                    case "tunerGradientIdle":
                        ColorUtility.TryParseHtmlString(colorMappingSpecs[i]["start"], out Color idle1);
                        ColorUtility.TryParseHtmlString(colorMappingSpecs[i]["end"], out Color idle2);
                        // The idle gradient starts blending at 0.2 instead of 0.1 and is fully
                        // opaque across its range.
                        spec.SetKeys(new GradientColorKey[2] { new GradientColorKey(idle1, 0.2f), new GradientColorKey(idle2, 0.9f) }, new GradientAlphaKey[2] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
                        foreach (var g in gradients) {
                            g.normalGradient = spec;
                        }
                        break;
                    case "tunerOutlineColor":
                        ColorUtility.TryParseHtmlString(colorMappingSpecs[i]["color"], out Color outline);
                        float width = colorMappingSpecs[i]["width"].AsFloat;
                        foreach (var o in knobOutlines) {
                            o.effectColor = outline;
                            // The outline is offset right and down by the same amount. A width of
                            // 2 gives (2, -2).
                            o.effectDistance = new Vector2(width, -width);
                        }
                        break;
                }
            }
        }

        Debug.Log("We have loaded the assets from the bundle to actual textures");
    }

    /// <summary>
    /// Used as the bundle-load failure callback; passes null to every updater.
    /// </summary>
    public void FallbackBranding() {
        Debug.Log("Applaying fallback branding");
        knobsUpdater.SwitchImage(null);
        knobsHighlightUpdater.SwitchImage(null);
        pegsUpdater.SwitchImage(null);
        washersUpdater.SwitchImage(null);
        headstockUpdater.SwitchImage(null);
    }
    /// <summary>
    /// Applies the per-string layout entries. Washers share the peg positions, since the layout
    /// stores no separate washer data.
    /// </summary>
    private void UpdateHeadstock() {
        Debug.Log("Now we apply the layout");
        for (int i = 0; i < knobsArray.Length; i++) {
            knobs[i].localPosition = headstockLayout.GetKnobPos(i);
            knobs[i].localRotation = headstockLayout.GetKnobRot(i);

            knobs[i].Find("HandleImage").localPosition = headstockLayout.GetKnobMainTexPos(i);
            knobs[i].Find("HandleImage").transform.localScale = headstockLayout.GetKnobMainTexScale(i);
            knobs[i].Find("Background").Find("Checkmark").localPosition = headstockLayout.GetKnobHighlightPos(i);
            knobs[i].Find("Background").Find("Checkmark").localScale = headstockLayout.GetKnobHighlightScale(i);
            pegs[i].localPosition = headstockLayout.GetPegPos(i);
            washers[i].localPosition = headstockLayout.GetPegPos(i);
            strings[0, i].localPosition = headstockLayout.GetStringTop(i);
            strings[1, i].localPosition = headstockLayout.GetStringBot(i);
            // The UILineRenderer on the bottom string's parent is redrawn through three points:
            // top, bottom, and 300 units below the bottom. A bottom point of (10, 50) gives a
            // third point of (10, -250).
            strings[1, i].parent.gameObject.GetComponent<UILineRenderer>().Points = new Vector2[] {
                strings[0, i].localPosition,
                strings[1, i].localPosition,
                strings[1, i].localPosition + new Vector3(0, -300, 0)
            };
        }
    }

    /// <summary>
    /// The public fields are what JsonUtility reads and writes, and their names are the JSON keys.
    /// Renaming one stops it loading from existing saved or downloaded layouts.
    /// </summary>
    [System.Serializable]
    public class HeadstockLayout {
        public Vector3 _headstockPosition;
        public Quaternion _headstockRotation;
        public Rect _headstockRect;
        public Vector3 _headstockScale;

        public Vector3 _tunerPosition;
        public Quaternion _tunerRotation;
        public Vector3 _helperPosition;
        public Quaternion _helperRotation;
        public Vector3 _rootPosition;
        public Quaternion _rootRotation;
        public Vector3[] _knobPos;
        public Vector3[] _knob_HighlightPos;
        public Vector3[] _knob_MainTexPos;
        public Vector3[] _knob_HighlightScale;
        public Vector3[] _knob_MainTexScale;
        public Vector3[] _pegPos;
        public Quaternion[] _knobRots;
        public Vector3[] _stringsTop;
        public Vector3[] _stringsBot;

        public string _headstockTexture;
        public string _handleTexture;
        public string _highlightTexture;
        public string _washerTexture;
        public string _nutTexture;

        /// <summary>
        /// Sizes every per-string array to stringCount. Indexed setters and getters throw for
        /// indices outside that range.
        /// </summary>
        public HeadstockLayout(int stringCount) {
            _knobPos = new Vector3[stringCount];
            _knob_HighlightPos = new Vector3[stringCount];
            _knob_MainTexPos = new Vector3[stringCount];
            _knob_HighlightScale = new Vector3[stringCount];
            _knob_MainTexScale = new Vector3[stringCount];
            _pegPos = new Vector3[stringCount];
            _knobRots = new Quaternion[stringCount];
            _stringsTop = new Vector3[stringCount];
            _stringsBot = new Vector3[stringCount];
        }
        public void SetRoot(Vector3 pos, Quaternion rot) {
            _rootPosition = pos;
            _rootRotation = rot;
        }
        public Vector3 GetRootPosition() {
            return _rootPosition;
        }
        public Quaternion GetRootRotation() {
            return _rootRotation;
        }
        public void SetTunerPosition(Vector3 pos, Quaternion rot) {
            _tunerPosition = pos;
            _tunerRotation = rot;
        }
        public Vector3 GetTunerPosition() {
            return _tunerPosition;
        }
        public Quaternion GetTunerRotation() {
            return _tunerRotation;
        }
        public void SetTunerHelperPosition(Vector3 pos, Quaternion rot) {
            _helperPosition = pos;
            _helperRotation = rot;
        }
        public Vector3 GetTunerHelperPosition() {
            return _helperPosition;
        }
        public Quaternion GetTunerHelperRotation() {
            return _helperRotation;
        }
        public void SetHeadstock(Vector3 pos, Quaternion rot, Rect rect, Vector3 scale) {
            _headstockPosition = pos;
            _headstockRotation = rot;
            _headstockRect = rect;
            _headstockScale = scale;
        }
        public Vector3 GetHeadstockPosition() {
            return _headstockPosition;
        }
        public Quaternion GetHeadstockRotation() {
            return _headstockRotation;
        }
        public Rect GetHeadstockRect() {
            return _headstockRect;
        }
        public Vector3 GetHeadstockScale() {
            return _headstockScale;
        }
        public void SetKnob(int index, Vector3 pos, Quaternion rot, Vector3 highlightPos, Vector3 mainTexPos, Vector3 highlightScale, Vector3 mainTexScale) {
            _knobPos[index] = pos;
            _knobRots[index] = rot;
            _knob_HighlightPos[index] = highlightPos;
            _knob_MainTexPos[index] = mainTexPos;
            _knob_HighlightScale[index] = highlightScale;
            _knob_MainTexScale[index] = mainTexScale;
        }
        public void SetPeg(int index, Vector3 pos) {
            _pegPos[index] = pos;
        }
        public Vector3 GetKnobPos(int index) {
            return _knobPos[index];
        }
        public Vector3 GetKnobHighlightPos(int index) {
            return _knob_HighlightPos[index];
        }
        public Vector3 GetKnobMainTexPos(int index) {
            return _knob_MainTexPos[index];
        }
        public Vector3 GetPegPos(int index) {
            return _pegPos[index];
        }
        public Quaternion GetKnobRot(int index) {
            return _knobRots[index];
        }
        public Vector3 GetKnobHighlightScale(int index) {
            return _knob_HighlightScale[index];
        }
        public Vector3 GetKnobMainTexScale(int index) {
            return _knob_MainTexScale[index];
        }
        public void SetString(int index, Vector3 top, Vector3 bot) {
            _stringsTop[index] = top;
            _stringsBot[index] = bot;
        }
        public Vector3 GetStringTop(int index) {
            return _stringsTop[index];
        }
        public Vector3 GetStringBot(int index) {
            return _stringsBot[index];
        }
    }
}
