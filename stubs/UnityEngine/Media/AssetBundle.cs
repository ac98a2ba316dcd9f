// Stand-in for the Unity engine: an asset bundle is a folder or a zip of one; its files load as textures, sprites, sounds, fonts or text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		// Relative path (lower case, with '/', as the engine names bundle assets) to its content.
		private readonly Dictionary<string, Func<byte[]>> assets = new Dictionary<string, Func<byte[]>>();

		// A folder, or a zip file of one; null when there is neither.
		public static AssetBundle LoadFromFile(string path)
		{
			if (File.Exists(path))
				using (FileStream stream = File.OpenRead(path)) return FromZip(Path.GetFileNameWithoutExtension(path), stream);
			if (!Directory.Exists(path)) return null;
			string folder = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
			var bundle = new AssetBundle { name = Path.GetFileName(folder) };
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				bundle.assets[Key(file.Substring(folder.Length + 1))] = () => File.ReadAllBytes(file);
			return bundle;
		}

		internal static AssetBundle FromZip(string name, Stream stream)
		{
			var bundle = new AssetBundle { name = name };
			try
			{
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
					foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0).OrderBy(e => e.FullName, StringComparer.Ordinal))
						using (var content = new MemoryStream())
						{
							using (Stream from = entry.Open()) from.CopyTo(content);
							byte[] data = content.ToArray();
							bundle.assets[Key(entry.FullName)] = () => data;
						}
			}
			catch (InvalidDataException)
			{
				return null;
			}
			return bundle;
		}

		private static string Key(string relativePath)
		{
			return relativePath.Replace('\\', '/').Replace(Path.DirectorySeparatorChar, '/').ToLowerInvariant();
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
			return asset == null ? null : AssetFile.Load(Path.GetFileNameWithoutExtension(asset), assets[asset](), type);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			assets.Clear();
		}

		// By its path or file name, with or without extension, in any case.
		private string Find(string name)
		{
			string key = Key(name);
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

	// Makes an asset of the asked type from a file's content: a texture or sprite from an image, a clip from WAV, a font from BMFont, or text.
	internal static class AssetFile
	{
		public static Object Load(string name, byte[] data, Type type)
		{
			if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
			{
				var texture = new Texture2D(2, 2) { name = name };
				if (!texture.LoadImage(data)) return null;
				if (type != typeof(Sprite)) return texture;
				Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				return sprite;
			}
			if (type == typeof(AudioClip))
				return AudioClip.FromWav(name, new MemoryStream(data));
			if (type == typeof(Font))
				return Font.FromBitmapFont(name, data);
			if (type == typeof(TextAsset) || type == typeof(Object))
				return new TextAsset(data) { name = name };
			return null;
		}
	}
}
