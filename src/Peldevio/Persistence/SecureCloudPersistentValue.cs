/*
 * Keeps a value of type T as JSON in the keychain through the FSG keychain wrapper, reading it
 * from the keychain again on every get.
 */
using UnityEngine;
using Peldevio;
using Peldevio.Remoting.Persistence;
using FSG.iOSKeychain;

namespace Peldevio.Persistence
{
	public class SecureCloudPersistentValue<T> : BasicObject, IPersistentValue<T>
	{
		private readonly string key;
		private T value;

		public SecureCloudPersistentValue(string key)
		{
			this.key = key;
		}

		public string Key
		{
			get { return key; }
		}

		public T Value
		{
			get
			{
				var valueAsJson = Keychain.GetValue(key);
				// When the keychain has no entry, the getter returns the last cached value, which
				// starts as T's default.
				if (valueAsJson != null)
				{
					value = JsonUtility.FromJson<T>(valueAsJson);
					Debug.Log("Keychain get " + key + "\n");
				}
				return value;
			}
			set
			{
				Debug.Log("Keychain set " + key + "\n");
				this.value = value;
				Keychain.SetValue(key, JsonUtility.ToJson(value));
			}
		}

		/// <summary>
		/// True only when the keychain holds a non-empty string for the key.
		/// </summary>
		public bool Exists { get { return !string.IsNullOrEmpty(Keychain.GetValue(key)); } }
	}
}
