/*
 * Keeps a value of type T as JSON under one key in cloud persistence, with a local cached copy.
 * The constructor registers a change callback for the key and reloads the value whenever
 * initialization or quota state changes. The finalizer removes these registrations.
 */
using System;

using UnityEngine;
using Peldevio.Remoting.Persistence;

namespace Peldevio.Persistence
{
	public class CloudPersistentValue<T> : BasicCloudPersistence, IPersistentValue<T>
	{
		private readonly string key;
		private T value;

		public CloudPersistentValue(string key)
		{
			this.key = key;
			BasicCloudPersistence.SetActionForKey(key, OnChange);
			BasicCloudPersistence.onInitializationChange += Initialize;
			BasicCloudPersistence.onQuotaViolationChange += Initialize;
			Initialize();
		}

		~CloudPersistentValue()
		{
			BasicCloudPersistence.RemoveActionForKey(key);
			BasicCloudPersistence.onInitializationChange -= Initialize;
			BasicCloudPersistence.onQuotaViolationChange -= Initialize;
		}

		public Action<T> OnValueChanged { get; set; }

		public string Key
		{
			get { return key; }
		}

		public T Value
		{
			get
			{
				return value;
			}
			set
			{
				this.value = value;
				Debug.Log("Cloud set key " + key + "=" + value + "\n");
				// Updates the cache first and then pushes the JSON form to cloud storage under the
				// same key.
				BasicCloudPersistence.SetValue(key, JsonUtility.ToJson(value));
			}
		}

		public bool Exists { get; private set; }

		private void Initialize()
		{
			var valueAsJson = BasicCloudPersistence.GetValue(key);
			// When no stored JSON exists, the cached value is kept and Exists stays unchanged.
			if (valueAsJson != null)
			{
				Debug.Log("Cloud initialize key " + key + "=" + value + "\n");
				value = JsonUtility.FromJson<T>(valueAsJson) ;
				Exists = true;
			}
		}

		/// <summary>
		/// If OnValueChanged is set, the new value is passed to it and the cache is left untouched.
		/// Only when no handler is set does the incoming value replace the cache directly.
		/// </summary>
		private void OnChange(string json)
		{
			var newValue = JsonUtility.FromJson<T>(json);
			if (OnValueChanged != null)
			{
				OnValueChanged(newValue);
			}
			else
			{
				value = newValue;
			}
		}
	}
}
