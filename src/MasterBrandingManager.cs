/*
 * Applies issuer-specific branding to the guitar headstock and the social media panel.
 * LoadBrandingSpecifications picks a specs file per issuer and LoadSpecs downloads it once
 * remoting is operating, caching the text in PlayerPrefs. ApplyBranding then parses it, keeps the
 * "files" node in the shared field and loads the named asset bundle; Success reads
 * "socialmediaLinks" from that node to relabel panel buttons, set their URLs and icons, and
 * finally hands the bundle to the headstock customizer. Pressing P reruns the whole chain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using Peldevio.Remoting;

public class MasterBrandingManager : MonoBehaviour {

    [SerializeField]
    private HeadstockCustomizer tuner;
    /// <summary>
    /// Storage folder prefix; the full path is this plus "&lt;issuer&gt;_" plus
    /// brandingSpecsFileName.
    /// </summary>
    private string specsPath = "AppResources/Branding/brandingGraphics/";
    [SerializeField]
    private string brandingSpecifications;
    [SerializeField]
    private string brandingSpecsUrl;
    [SerializeField]
    private string brandingSpecsFileName;
    [SerializeField]
    private string testValue;
    [SerializeField]
    private GameObject SocialPanel;

    /// <summary>
    /// Shared between ApplyBranding and Success: ApplyBranding sets it to the "files" object and
    /// Success narrows it to "socialmediaLinks", so Success depends on ApplyBranding having run
    /// just before it.
    /// </summary>
    JSONNode node;

    /// <summary>
    /// Parses the stored text on each call and returns its first element.
    /// </summary>
    public JSONNode BrandingSpecifications() {
        return JSON.Parse(brandingSpecifications)[0];
    }

    void Start() {
        tuner.Initialize();
        LoadBrandingSpecifications(GuitarDiaryManager.Instance().GetCodeIssuer());
    }
    
    public void Update() {
        if (Input.GetKeyDown(KeyCode.P)) {
            Debug.Log("Start JSON download");
            LoadBrandingSpecifications(GuitarDiaryManager.Instance().GetCodeIssuer());
        }
    }


    public void LoadBrandingSpecifications(string issuer)
    {
        // A null or empty issuer, one particular issuer string, or being outside a branded
        // guitar-code period all fall back to the "default" specs.
        if ((issuer == null) || (issuer == string.Empty) || (issuer == "Mellevel") || !BrandingManager.IsOnBrandedGuitarCodePeriod)
        {
            issuer = "default";
        }
        // Resets the headstock to default positioning before the download, so the default layout
        // shows until branding arrives.
        tuner.LoadDefaultPositioning();
        StartCoroutine(LoadSpecs(specsPath + issuer + "_" + brandingSpecsFileName));
    }

    private IEnumerator LoadSpecs(string path) {
        // Checks once per frame; the download starts only once remoting reports it is operating.
        while (RemotingManager.CurrentState != RemotingManager.State.Operating) {
            yield return null;
        }
        
        // The continuation runs on the captured synchronization context, so the PlayerPrefs and
        // Unity object calls stay on the main thread; a failed or cancelled download only logs and
        // changes nothing.
        RemotingManager.Storage.DownloadText (path).ContinueWith ((task) => {
            if (task.IsFaulted || task.IsCanceled) {
                Debug.LogError("Failed to download branding specifications: " + task.Exception);
                return;
            }
            brandingSpecifications = task.Result;
            PlayerPrefs.SetString ("brandingSpecifications", brandingSpecifications);
            ApplyBranding ();
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    private void ApplyBranding() {
        if (PlayerPrefs.HasKey("brandingSpecifications")) {
            Debug.Log("Found branding specifications");
            brandingSpecifications = PlayerPrefs.GetString("brandingSpecifications");
            node = JSON.Parse(brandingSpecifications)[0]["files"];
            // Loads the bundle named under "files" at the given version, calling Success when it
            // is ready.
            AssetBundleManager.LoadAssetBundle(node["assetBundle"], node["version"].AsInt, "Branding/assetBundles/", Success, null);
        }
    }

    public void Success(AssetBundleManager.AssetLoader loader) {
        Debug.Log("Success loading assetBundle in Master branding");
        node = node["socialmediaLinks"];

        Transform blockButton;
        Transform blockText;

        for (int blockIndex = 0; blockIndex < node.Count; blockIndex++) {
            Debug.Log("Parsing block: " + node[blockIndex]["id"] + ", with title of: " + node[blockIndex]["legend"]);
            // Each block id maps to a child named "<id>Social" holding a "SocialText" label.
            blockButton = SocialPanel.transform.Find(node[blockIndex]["id"] + "Social");
            blockText = blockButton.Find("SocialText");
            
            var locationLocalize = blockText.gameObject.GetComponent<I2.Loc.Localize>();
            // A Localize component takes the translation key when one is given; without the
            // component the raw legend is written instead.
            if (locationLocalize != null)
            {
                var translationKey = (string)node[blockIndex]["translationKey"];
                if (translationKey != null && translationKey != string.Empty) {
                    locationLocalize.Term = translationKey;
                }
            }
            else
            {
                blockText.GetComponent<Text>().text = node[blockIndex]["legend"];
            }

            for (int linkIndex = 0; linkIndex < node[blockIndex]["links"].Count; linkIndex++) {
                
                Debug.Log("Title: " + node[blockIndex]["links"][linkIndex]["legend"] + ", designated url: " + node[blockIndex]["links"][linkIndex]["url"] + ", wih icon graphics: " + node[blockIndex]["links"][linkIndex]["icon"]);
                // Each link id maps to a child "<id>Button" whose OpenWebpageOnClick receives the
                // URL.
                var linkButton = blockButton.Find(node[blockIndex]["links"][linkIndex]["id"] + "Button");
                linkButton.GetComponent<OpenWebpageOnClick>().url = node[blockIndex]["links"][linkIndex]["url"];

                Debug.Log("." + node[blockIndex]["links"][linkIndex]["icon"].Value + ".");
                var texturePath = node[blockIndex]["links"][linkIndex]["icon"].Value;
                // Icons load only if the bundle contains the path; the sprite is created
                // asynchronously from the whole texture with a centred pivot.
                if (loader.AssetBundle.Contains(texturePath)) {
                    loader.LoadAsset<Texture2D> (texturePath, 
                    (tempTexture)=> {
                        Debug.Log("Found texture:" + tempTexture.name + " to be asigned to: " + linkButton.name);
                        linkButton.Find("Icon").GetComponent<Image>().sprite = Sprite.Create(tempTexture, new Rect(0, 0, tempTexture.width, tempTexture.height), new Vector2(0.5f, 0.5f));
                    }, ()=> { });
                }
                
                // Reuses blockText for the link's own "Text" label.
                blockText = linkButton.Find("Text");
                blockText.GetComponent<Text>().text = node[blockIndex]["links"][linkIndex]["legend"];
            }
        }

        // After the panel is done, the headstock customizer checks the same bundle for its
        // branding.
        tuner.CheckBranding(loader.AssetBundle);
    }
}
