using System;
using UnityEngine;
using Peldevio.Remoting.Utility;
using System.IO;
using Peldevio;

namespace Peldevio.Persistence
{
	public class DevicePersistentValue<T> : PersistentValue<T> where T : IComparable
	{

		private static Holder<bool> hasPermission = null;

		public DevicePersistentValue(string key) : base(key)
		{
		}

		public static bool HasPermission //Check if the app has permission to save files.
		{
			get
			{
				if(hasPermission == null)
				{
					
					#if UNITY_ANDROID
					try
					{
                                            File.WriteAllText(Path.Combine(PersistentValueDirectory, "DevicePersistentValuePermissionTest"), "True");
                                            File.Delete(Path.Combine(PersistentValueDirectory, "DevicePersistentValuePermissionTest"));
                                            hasPermission = new Holder<bool>(true);
					}
					catch (System.UnauthorizedAccessException)
					{
                                            hasPermission = new Holder<bool>(false);
					}
					#elif UNITY_IOS
					hasPermission = new Holder<bool>(true);
					#else
					hasPermission = new Holder<bool>(true);
					#endif
				}
				return hasPermission.value;
			}
		}
		protected override void StoreInt(int value)
		{
			Store(value.ToString());
		}

		protected override int LoadInt()
		{
			var result = 0;
			int.TryParse(Recall(), out result);
			return result;
		}

		protected override void StoreFloat(float value)
		{
			Store(value.ToString());
		}

		protected override float LoadFloat()
		{
			var result = (float)0;
			float.TryParse(Recall(), out result);
			return result;
		}

		protected override void StoreBool(bool value)
		{
			Store(value.ToString());
		}

		protected override bool LoadBool()
		{
			var result = (bool)false;
			bool.TryParse(Recall(), out result);
			return result;
		}

		protected override void StoreString(string value)
		{
			Store(value);
		}

		protected override string LoadString()
		{
			return Recall();
		}

		protected override bool ValueExists()
		{
			if (HasPermission)
			{
                            return File.Exists(Path.Combine(PersistentValueDirectory, Key));
			}
			else //We don't have permission to save files, so let's use fallback to PlayerPrefs.
			{
				return PlayerPrefs.HasKey(FallbackKey);
			}
		}

		private void Store(string value)
		{
			if (HasPermission)
			{
                            File.WriteAllText(Path.Combine(PersistentValueDirectory, Key), value);
			}
			else //We don't have permission to save files, so let's use fallback to PlayerPrefs.
			{
				PlayerPrefs.SetString(FallbackKey, value);
			}
		}

		private string Recall()
		{
			if (HasPermission)
			{
                            var path = Path.Combine(PersistentValueDirectory, Key);
                            if (File.Exists(path))
                            {
                                return File.ReadAllText(path);
                            }
                            return null;
			}
			else //We don't have permission to save files, so let's use fallback to PlayerPrefs.
			{
				return PlayerPrefs.GetString(FallbackKey);
			}
		}

		private void Remove()
		{
			if (HasPermission)
			{
                            var path = Path.Combine(PersistentValueDirectory, Key);
                            if (File.Exists(path))
                            {
                                File.Delete(Path.Combine(PersistentValueDirectory, Key));
                            }
			}
			else //We don't have permission to save files, so let's use fallback to PlayerPrefs.
			{
				PlayerPrefs.DeleteKey(FallbackKey);
			}
		}

		private string FallbackKey //Because there's no permission to save, save with PlayerPrefs.
		{
			get
			{
				return "DevicePersistentValueFallback" + Key;
			}
		}

		private static string PersistentValueDirectory //Changed the path on android to external storage directory.
		{
			get
			{
				#if UNITY_ANDROID
				string directoryPath;
				using (var environmentClass = new AndroidJavaClass("android.os.Environment"))
				using (var storageDirectory = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
				{
					directoryPath = storageDirectory.Call<string>("getAbsolutePath");
				}
				var path         = Path.Combine(directoryPath, Application.identifier + ".persistent");
				Directory.CreateDirectory(path);
				return path;
				#elif UNITY_IOS
				var path = Path.Combine(Application.persistentDataPath, "DevicePersistentValues");
				Directory.CreateDirectory(path);
				return path;
				#else
				var path = Path.Combine(Application.temporaryCachePath, "DevicePersistentValues");
				Directory.CreateDirectory(path);
				return path;
				#endif
			}
		}
	}
}
