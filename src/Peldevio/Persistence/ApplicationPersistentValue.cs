/*
 * Backs PersistentValue<T> with Unity's PlayerPrefs under the value's key, supplying the typed
 * hooks that the base class dispatches to.
 */
using System;
using UnityEngine;
using Peldevio.Remoting.Utility;

namespace Peldevio.Persistence
{
	public class ApplicationPersistentValue<T> : PersistentValue<T> where T : IComparable
	{
		public ApplicationPersistentValue(string key) : base(key)
		{
		}

		protected override void StoreInt(int value)
		{
			PlayerPrefs.SetInt(Key, value);
		}

		protected override int LoadInt()
		{
			// PlayerPrefs returns its default for a missing key, so call Exists to tell a stored
			// zero from no value.
			return PlayerPrefs.GetInt(Key);
		}

		protected override void StoreFloat(float value)
		{
			PlayerPrefs.SetFloat(Key, value);
		}

		protected override float LoadFloat()
		{
			return PlayerPrefs.GetFloat(Key);
		}

		protected override void StoreBool(bool value)
		{
			// Bools are stored as 1 or 0. LoadBool treats any nonzero int as true.
			PlayerPrefs.SetInt(Key, value ? 1 : 0);
		}

		protected override bool LoadBool()
		{
			return PlayerPrefs.GetInt(Key) != 0;
		}

		protected override void StoreString(string value)
		{
			PlayerPrefs.SetString(Key, value);
		}

		protected override string LoadString()
		{
			return PlayerPrefs.GetString(Key);
		}

		protected override bool ValueExists()
		{
			return PlayerPrefs.HasKey(Key);
		}
	}
}
