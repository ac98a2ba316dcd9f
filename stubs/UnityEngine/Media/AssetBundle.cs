// Stand-in for the Unity engine: an asset bundle is a folder; its files load as textures, sprites, sounds or text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		// Relative path (lower case, with '/', as the engine names bundle assets) to file.
		private Dictionary<string, string> assets = new Dictionary<string, string>();

		// Null when there is no such folder.
		public static AssetBundle LoadFromFile(string path)
		{
			if (!Directory.Exists(path)) return null;
			string folder = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
			var bundle = new AssetBundle { name = Path.GetFileName(folder) };
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				bundle.assets[file.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/').ToLowerInvariant()] = file;
			return bundle;
		}

		public string[] GetAllAssetNames()
		{
			return assets.Keys.ToArray();
		}

		public bool Contains(string name)
		{
			return Find(name) != null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			string asset = Find(name);
			return asset == null ? null : AssetFile.Load(assets[asset], type);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			assets.Clear();
		}

		// By its path or file name, with or without extension, in any case.
		private string Find(string name)
		{
			string key = name.Replace('\\', '/').ToLowerInvariant();
			return assets.Keys.FirstOrDefault(a => a == key || Stem(a) == key || Path.GetFileName(a) == key || Stem(Path.GetFileName(a)) == key);
		}

		private static string Stem(string path)
		{
			int dot = path.LastIndexOf('.');
			return dot > path.LastIndexOf('/') ? path.Substring(0, dot) : path;
		}
	}

	public static class Caching
	{
		public static bool ready
		{
			get { return true; }
		}
	}

	// Makes an asset of the asked type from a file: a texture or sprite from an image, a clip from a WAV file, or text.
	internal static class AssetFile
	{
		public static Object Load(string path, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
			{
				var texture = new Texture2D(2, 2) { name = name };
				if (!texture.LoadImage(File.ReadAllBytes(path))) return null;
				if (type != typeof(Sprite)) return texture;
				Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				return sprite;
			}
			if (type == typeof(AudioClip))
				using (FileStream stream = File.OpenRead(path)) return AudioClip.FromWav(name, stream);
			if (type == typeof(TextAsset) || type == typeof(Object))
				return new TextAsset(File.ReadAllBytes(path)) { name = name };
			return null;
		}
	}
}
