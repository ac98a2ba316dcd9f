/*
 * Fetches the product list from cloud storage once the remoting backend reaches its Operating
 * state, and replaces the app's built-in codeProducts with it. Start downloads at once if the
 * backend is already operating. Otherwise it registers a listener that downloads on the first
 * Operating state and then unsubscribes. The download continuation parses the text into a fresh
 * list, and AppSettings is overwritten only when that list is non-empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Peldevio.Remoting;
using SimpleJSON;

public class CodeProductManager : MonoBehaviour
{
    // If this filename is changed, remember to refresh the Firebase Cloud Storage file with the new names
    const string cloudStoragePath = "AppResources/Products/";
    [Header("Searching CodeProducts in Firebase from folder:")]
    [Space(-5f)]
    [Header("    AppResources/Products/")]
    [Space(10f)]
    [SerializeField] string FirebaseCodeProductFilename;
    [SerializeField] private List<AppSettings.CodeProduct> remoteCodeProducts;

    /// <summary>
    /// At start we wait for the Remoting Operating state that indicates that we have Firebase initialized
    /// </summary>
    public void Start()
    {     
        if(RemotingManager.CurrentState == RemotingManager.State.Operating)
        {
            DownloadGuitarCodeProducts();
            Debug.Log("AppSettings CodeProducts Updated");
            return;
        }
        RemotingManager.OnStateChanged.AddListener(OnRemotingStateChanged);
    }
    private void OnDestroy()
    {
        RemotingManager.OnStateChanged.RemoveListener(OnRemotingStateChanged);
    }
    private void OnRemotingStateChanged(RemotingManager.State state)
    {
        if (state == RemotingManager.State.Operating)
        {
            DownloadGuitarCodeProducts();
            // Removing the listener keeps later Operating transitions from downloading again.
            RemotingManager.OnStateChanged.RemoveListener(OnRemotingStateChanged);
            Debug.Log("AppSettings CodeProducts Updated");
        }
    }
    /// <summary>
    /// Returns an empty list while a download is still pending.
    /// </summary>
    public List<AppSettings.CodeProduct> GetRemoteCodeProducts()
    {
        return remoteCodeProducts;
    }
    /// <summary>
    /// Download .JSON Text file from Firebase AppResources/Products/ CloudStorage Folder containing the CodeProducts
    /// </summary>
    internal void DownloadGuitarCodeProducts()
    {
        string codeProductsJSON;
        // The list is replaced before the download starts, so readers see an empty list until
        // parsing finishes.
        remoteCodeProducts = new List<AppSettings.CodeProduct>();
        string firebaseFile = cloudStoragePath + FirebaseCodeProductFilename;
        var firebaseStorage = RemotingManager.Storage;
        firebaseStorage.DownloadText(firebaseFile).ContinueWith(task =>
        {
            // Reading Result rethrows the error of a failed download inside the continuation. In
            // that case nothing is parsed, and AppSettings keeps its current products.
            codeProductsJSON = task.Result;
            ParseGuitarCodeProducts(codeProductsJSON);
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }
    /// <summary>
    /// Parse the CodeProduct from a JSON file downloaded from Firebase 
    /// </summary>
    internal void ParseGuitarCodeProducts(string JSONString)
    {
        // Takes the first child of the root. For example, {"products":[{...},{...}]} yields the
        // array, and each element is re-serialized and mapped onto CodeProduct fields by
        // JsonUtility.
        JSONNode remoteGuitarPanelsJSONNode = JSON.Parse(JSONString)[0];
        if (remoteGuitarPanelsJSONNode != null)
        {
            for (int i = 0; i < remoteGuitarPanelsJSONNode.Count; i++)
            {
                remoteCodeProducts.Add(JsonUtility.FromJson<AppSettings.CodeProduct>(remoteGuitarPanelsJSONNode[i].ToString()));
            }
        }
        // An empty or unmatched file leaves the built-in products in place.
        if (remoteCodeProducts.Count > 0)
        {
            // Update the AppSettings codeProducts array with those updated from Firebase
            AppSettings.Instance().codeProducts = remoteCodeProducts.ToArray();
        }
    }
}
