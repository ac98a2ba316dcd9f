/*
 * Loads asset bundles by name and version and hands them to callers through AssetLoader objects.
 * It tries a local AssetBundles file first, and otherwise a cached download from remote storage. A
 * static dictionary keyed by name plus version lets concurrent requests for one bundle share a
 * single load, with later callers only queueing a handler. Each AssetLoader raises its reference's
 * count when created and lowers it when finalized. The loading coroutine keeps serving queued
 * handlers every frame until that count reaches zero, then unloads the bundle and drops the entry.
 * All coroutines run on one lazily created, persistent manager object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Peldevio.Remoting;

public class AssetBundleManager : MonoBehaviour
{
    private static AssetBundleManager instance;

    private static Dictionary<string, AssetBundleReference> nameToReference = new Dictionary<string, AssetBundleReference>();
    private static string gsBasePath = "AppResources/";

    public class AssetLoader
    {
        private AssetLoader()
        {
        }
        internal AssetLoader(AssetBundleReference reference)
        {
            this.reference = reference;
            reference.IncreaseReferenceCount();
        }
        /// <summary>
        /// The count falls only when the garbage collector finalizes a loader, so a bundle stays
        /// loaded while unreleased loaders exist and until collection actually runs.
        /// </summary>
        ~AssetLoader()
        {
            reference.DecreaseReferenceCount();
        }

        public AssetBundle AssetBundle
        {
            get { return this.reference.assetBundle; }
        }
        public void LoadAsset<T>(string name, Action<T> success, Action failure = null) where T : UnityEngine.Object
        {
            // The callback runs on a later frame through the manager's coroutine, not before this
            // call returns.
            AssetBundleManager.LoadAsset<T>(reference.assetBundle, name, success, failure);
        }

        internal AssetBundleReference reference;
    }

    internal class AssetBundleReference
    {
        private int referenceCount = 0;
        /// <summary>
        /// Pending callbacks, drained in arrival order by the loading coroutine once the bundle has
        /// either loaded or failed.
        /// </summary>
        private Queue<Handler> handlers = new Queue<Handler>();

        public AssetBundleReference(string name, int version)
        {
            this.name = name;
            this.version = version;
        }

        public int ReferenceCount
        {
            get { return referenceCount; }
        }

        public bool HasHandlers
        {
            get { return handlers.Count != 0; }
        }

        public void Enqueue(Handler handler)
        {
            handlers.Enqueue(handler);
        }

        public Handler Dequeue()
        {
            return handlers.Dequeue();
        }

        public void IncreaseReferenceCount()
        {
            // Interlocked is used because finalizers, which call the decrement, run on the garbage
            // collector's thread rather than Unity's main thread.
            Interlocked.Increment(ref referenceCount);
        }

        public void DecreaseReferenceCount()
        {
            Interlocked.Decrement(ref referenceCount);
        }

        public AssetBundle assetBundle;
        public string name;
        public int version;

        public struct Handler
        {
            public Action<AssetLoader> success;
            public Action failure;
            public AssetLoader loader;
        }
    }

    private static AssetBundleManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("AssetBundleManager").AddComponent<AssetBundleManager>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public static void LoadAssetBundle(string name, int version, string url, Action<AssetLoader> success = null, Action failure = null)
    {
        Instance.StartCoroutine(LoadAssetBundleCoroutine(name, version, url, success, failure));
    }

    internal static void LoadAsset<T>(AssetBundle bundle, string name, Action<T> success, Action failure = null) where T : UnityEngine.Object
    {
        Instance.StartCoroutine(LoadAssetCoroutine<T>(bundle, name, success, failure));
    }

    private static IEnumerator LoadAssetCoroutine<T>(AssetBundle bundle, string name, Action<T> success, Action failure) where T : UnityEngine.Object
    {
        // LoadAsset itself is synchronous; the yield only defers the callback to the next frame.
        T asset = bundle.LoadAsset<T>(name);
        yield return null;
        if (asset != null)
        {
            success(asset);
        }
        else if (failure != null)
        {
            failure();
        }
    }

    private static IEnumerator LoadAssetBundleCoroutine(string name, int version, string url, Action<AssetLoader> success, Action failure)
    {
        // For example, name "songs" with version 3 gives the key "songs3".
        string key = Key(name, version);
        string localBundlePath = FileUtils.GetBundlePathForLoadFromFile(Path.Combine("AssetBundles", name));

        // If it's already being loaded, just queue the handler.
        if (nameToReference.ContainsKey(key))
        {
            Utility.Log.Message("Already loading asset bundle " + name + "...");
            AssetBundleReference reference = nameToReference[key];
            // The coroutine that owns the reference serves this handler, either when its load
            // finishes or on a later pass of its dispatch loop. The new loader also keeps that
            // loop running.
            reference.Enqueue(new AssetBundleReference.Handler { success = success, failure = failure, loader = new AssetLoader(reference) });
            yield break;
        }
        else
        {
            // Create an asset bundle reference so other 'threads' can quit early and while waiting for this on to complete.
            AssetBundleReference reference = CreateReference(name, version);
            // The first handler's loader sets the count to 1, which keeps the dispatch loop below
            // alive until that loader is finalized.
            reference.Enqueue(new AssetBundleReference.Handler { success = success, failure = failure, loader = new AssetLoader(reference) });

            // load local bundle

            using (WWW www = new WWW(localBundlePath))
            {
                Debug.Log("Loading local asset bundle " + localBundlePath + "...\n");
                yield return www;
                // A missing or unreadable local file leaves assetBundle null, so control falls
                // through to the remote path.
                if (www.error == null)
                {
                    Debug.Log("...done.\n");
                    reference.assetBundle = www.assetBundle;
                }
                else
                {
                    Debug.Log("..." + localBundlePath + " unavailable.\n");
                }
            }

            // Local bundle unavailable, request from firebase cloud

            if (reference.assetBundle == null)
            {
                // Waits for Unity's cache system and for the remoting layer to be operating before
                // asking storage for a download URL.
                while (!UnityEngine.Caching.ready)
                {
                    yield return null;
                }

                while (RemotingManager.CurrentState != RemotingManager.State.Operating)
                {
                    yield return null;
                }

                // The remote path is gsBasePath + url + "android/" + name, so url "bundles/" and
                // name "songs" give "AppResources/bundles/android/songs".
                url += "android/";
                string path = gsBasePath + url + name;
                Debug.Log(path);

                var uriIenum = new TaskToIEnumerator<Uri>(RemotingManager.Storage.GetDownloadUrl(path));
                yield return uriIenum;

                // A faulted or cancelled URL lookup skips the download and leaves assetBundle
                // null, so the failure handlers run. Otherwise LoadFromCacheOrDownload reuses
                // Unity's cached copy when the version matches and downloads it if not.
                if (uriIenum.task.IsFaulted || uriIenum.task.IsCanceled)
                    Debug.LogError("Fetching asset bundle " + url + "/" + name + " failed: " + uriIenum.task.Exception);
                else
                using (WWW www = WWW.LoadFromCacheOrDownload(uriIenum.task.Result.ToString(), version))
                {
                    Debug.Log("Fetching asset bundle " + uriIenum.task.Result + "...\n");
                    yield return www;

                    if (www.error == null)
                    {
                        Debug.Log("...done.\n");
                        reference.assetBundle = www.assetBundle;
                    }
                    else
                    {
                        Debug.LogError("Fetching asset bundle " + url + "/" + name + " failed: " + www.error);
                    }
                }
            }

            // Ok, we are done
            do
            {
                // Each pass drains every handler queued so far, including ones added by later
                // requests while the loop waits. Success handlers receive their own loader;
                // failure handlers receive nothing.
                if (reference.assetBundle != null)
                {
                    while (reference.HasHandlers)
                    {
                        var handler = reference.Dequeue();
                        if (handler.success != null)
                            handler.success(handler.loader);
                    }
                }
                else
                {
                     Utility.Log.Message("Failed loading " + name);
                   while (reference.HasHandlers)
                    {
                        var handler = reference.Dequeue();
                        if (handler.failure != null)
                            handler.failure();
                    }
                }
                // Yielding a frame between passes lets other requests enqueue, and the loop exits
                // only once every loader created for this reference has been finalized.
                yield return null;
            } while (reference.ReferenceCount != 0);
        }
        // Reached only by the coroutine that created the reference; callers that found the key
        // already present leave through yield break.
        DestroyReference(name, version);
    }

    private static AssetBundleReference CreateReference(string name, int version, AssetBundle assetBundle = null)
    {
        string key = Key(name, version);
        AssetBundleReference reference = new AssetBundleReference(name, version);
        reference.assetBundle = assetBundle;
        // Dictionary.Add throws if the key exists already; the ContainsKey check in the loading
        // coroutine keeps its own calls from hitting that.
        nameToReference.Add(key, reference);
        return reference;
    }

    internal static void DestroyReference(string name, int version)
    {
        string key = Key(name, version);
        if (nameToReference.ContainsKey(key))
        {
            AssetBundleReference reference = nameToReference[key];
            if (reference.assetBundle != null)
            {
                // Unload(false) frees the bundle's data but keeps any assets already loaded from
                // it.
                reference.assetBundle.Unload(false);
            }
            reference.assetBundle = null;
            nameToReference.Remove(key);
            Utility.Log.Message("Destroyed " + name);
        }
    }

    private static string Key(string name, int version)
    {
        return name + version.ToString();
    }

}
