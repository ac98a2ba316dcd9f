/*
 * Backs PersistentValue<T> with AESPlayerPrefs under the same key, so the base class's type
 * dispatch and caching apply unchanged.
 */
using System;

namespace Peldevio.Persistence
{
	public class SecurePersistentValue<T> : PersistentValue<T> where T : IComparable
	{
		public SecurePersistentValue(string key) : base(key)
		{
		}

		protected override void StoreInt(int value)
		{
			AESPlayerPrefs.SetInt(Key, value);
		}

		protected override int LoadInt()
		{
			return AESPlayerPrefs.GetInt(Key);
		}

		protected override void StoreFloat(float value)
		{
			AESPlayerPrefs.SetFloat(Key, value);
		}

		protected override float LoadFloat()
		{
			return AESPlayerPrefs.GetFloat(Key);
		}

		protected override void StoreBool(bool value)
		{
			// Bools are stored as 1 or 0. LoadBool treats only 1 as true, unlike the
			// PlayerPrefs-backed version, which accepts any nonzero int.
			AESPlayerPrefs.SetInt(Key, value ? 1 : 0);
		}

		protected override bool LoadBool()
		{
			return AESPlayerPrefs.GetInt(Key) == 1;
		}

		protected override void StoreString(string value)
		{
			AESPlayerPrefs.SetString(Key, value);
		}

		protected override string LoadString()
		{
			return AESPlayerPrefs.GetString(Key);
		}

		protected override bool ValueExists()
		{
			// Existence is checked through AESPlayerPrefs.Contains rather than by loading the
			// value.
			return AESPlayerPrefs.Contains(Key);
		}
	}
}
