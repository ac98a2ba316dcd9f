/*
 * Stores string values by key in PersistentString when it reports permission, and in Unity's
 * PlayerPrefs otherwise. A singleton created on first use holds a table of per-key callbacks.
 * SetValue fires a key's callback only on the PersistentString path, and only when the new value
 * differs from the stored one.
 */
using System.Collections.Generic;

namespace Peldevio.Remoting.Persistence
{
    public class BasicCloudPersistence : BasicObject
    {
        protected static System.Action onInitializationChange;
        protected static System.Action onQuotaViolationChange;
        private static BasicCloudPersistence instance;
        protected Dictionary<string, System.Action<string>> onValueChanged = new Dictionary<string, System.Action<string>>();

        // Dummy constructor to not allow instance creation
        protected BasicCloudPersistence()
        {}

        /// <summary>
        /// The instance is built on first access and reused after that, so all the static helpers
        /// share one callback table.
        /// </summary>
        private static BasicCloudPersistence Instance
        {
            get {
                if (instance == null) {
                    instance = new BasicCloudPersistence();
                }
                return instance;
            }
        }

        protected static string GetValue(string key)
        {
            if (PersistentString.HasPermission) {
                return PersistentString.Recall(key);
            } else {
                return UnityEngine.PlayerPrefs.GetString(key);
            }
        }

        protected static void SetValue(string key, string value)
        {
            if (PersistentString.HasPermission) {
                // Comparing with the recalled value skips both the store and the callback when
                // nothing changes; setting "a" on a key that already holds "a" does nothing.
                if (value != PersistentString.Recall(key)) {
                    PersistentString.Store(key, value);
                    if (Instance.onValueChanged.ContainsKey(key)) {
                        Instance.onValueChanged[key].Invoke(value);
                    }
                }
            } else {
                // This path writes every time and never invokes a registered callback.
                UnityEngine.PlayerPrefs.SetString(key, value);
            }
        }

        protected static void SetActionForKey(string key, System.Action<string> action)
        {
            // Indexer assignment replaces any action already set for the key rather than chaining
            // onto it.
            Instance.onValueChanged[key] = action;
        }

        protected static void RemoveActionForKey(string key)
        {
            Instance.onValueChanged.Remove(key);
        }
    }
}
