/*
 * Stores small string values as files named by key under a folder on Android external storage.
 * Every access asks Android for the storage path and creates the folder if it is absent.
 * HasPermission probes writability once by writing and deleting a test file, then caches the
 * result.
 */
using System;
using System.IO;
using UnityEngine;

public static class PersistentString {

    private static string PersistentValueDirectory
    {
        get
        {
            string sdcardPath;
            // Both Java wrappers are disposed after the path is read, releasing their JNI
            // references.
            using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
            using (AndroidJavaObject storageDirectory = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
            {
                sdcardPath = storageDirectory.Call<string>("getAbsolutePath");
            }
            string cachePath = Path.Combine(sdcardPath, Application.identifier + ".persistent");
            Directory.CreateDirectory(cachePath);
            return cachePath;
        }
    }
    /// <summary>
    /// Null until the first HasPermission check; afterwards it holds the cached result, which is
    /// not probed again.
    /// </summary>
    private static Holder<bool> hasPermission = null;
    public static bool HasPermission
    {
        get
        {
            if (hasPermission == null)
            {
                try
                {
                    File.WriteAllText(Path.Combine(PersistentValueDirectory, "ProgressControllerPersistentValueStorePermissionTest"), "True");
                    File.Delete(Path.Combine(PersistentValueDirectory, "ProgressControllerPersistentValueStorePermissionTest"));
                    hasPermission = new Holder<bool>(true);
                }
                catch(UnauthorizedAccessException)
                {
                    // Only an access refusal counts as no permission.
                    hasPermission = new Holder<bool>(false);
                }
            }
            return hasPermission.value;
        }
    }

    public static void Store(string key, string value)
    {
        // Overwrites any existing value for the key.
        File.WriteAllText(Path.Combine(PersistentValueDirectory, key), value);
    }

    public static string Recall(string key)
    {
        string path = Path.Combine(PersistentValueDirectory, key);
        if (File.Exists(path))
        {
            return File.ReadAllText(path);
        }

        // Null signals that no value was stored for this key.
        return null;
    }

    public static void Remove(string key)
    {
        string path = Path.Combine(PersistentValueDirectory, key);
        if (File.Exists(path))
        {
            File.Delete(Path.Combine(PersistentValueDirectory, key));
        }
    }
}
